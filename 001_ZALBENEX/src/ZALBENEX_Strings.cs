namespace ZALBENEX
{
	/// <summary>
	/// A collection of string constants used in AutoCAD and EPANET commands.
	/// </summary>
	public static class ZALBENEX_Strings
	{
		/// <summary> The path to the IntelliRain template.  The template is one level below the executable
		/// call root.</summary>
		public const string TemplatePath = @"\RD-Template.dwt";

		/// <summary> The path to the IntelliRain custom dwg.  The DWG is one level below the executable
		/// call root.  Used in case the IntelliRain dwt doesn't have what we need.</summary>
		public const string CustomDWGPath = @"\Custom-Template.dwg";

		/// <summary>Contains the IntelliRain block text style (for designators and "mustard drop" blocks)</summary>
		public const string BlockTextStyle = "ZALBENEX_Blocks";

		/// <summary>Contains the IntelliRain pipe size text style (for labeling pipe sizes next to pipes) </summary>
		public const string PipeSizeTextStyle = "ZALBENEX_PipeSize";

		/// <summary>Contains the MLeader Style for pipe labels.</summary>
		public const string PipeLabelLeaderStyle = "ZALBENEX_PipeSize";

		/// <summary>Contains the MLeader Style for the Mainline pipe labels.</summary>
		public const string MainlinePipeLabelLeaderStyle = "ZALBENEX_MainlineSize";

		/// <summary>The name of the block for designators ("P-1a", etc.)</summary>
		public const string DesignatorBlock = "IR-designator";

		/// <summary>The name of the block for mainline pipe label props ("mustard drop")</summary>
		public const string PipePropBlock = "IR-PipeProps";

		/// <summary>The name of the block for Sprinkler control valve labels.</summary>
		public const string LinkLabelBlock = "IR-LinkLabel";

		/// <summary>The name of the block for Node labels.</summary>
		public const string NodeLabelBlock = "IR-NodeLabel";

		/// <summary>(Valves only) The prefix for ValveID attributes.</summary>
		public const string ValveIDPrefix = "ZALBENEX-V-";

		/// <summary>The dictionary holding demand scenerios associated with the design.</summary>
		public const string ZALBENEX_DEMAND_SCENARIOS = "ZALBENEX_DEMAND_SCENARIOS";

		/// <summary>The dictionary holding the sprinker IDs associated with the design.</summary>
		public const string SprinkDictionary = "ZALBENEX_SPRINKLERS";

		/// <summary>The dictionary holding the Valve IDs and their associated (outflow!) sprinklers.</summary>
		public const string VALVE_DICTIONARY = "ZALBENEX_VALVES";
	}
}
