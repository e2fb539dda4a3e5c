// Stand-in for the BricsCAD .NET API (Bricscad.EditorInput prompt options, results and enums): plain in-memory
// replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    /// <summary>Outcome of a prompt.</summary>
    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001
    }

    /// <summary>The keywords a prompt accepts.</summary>
    public partial class KeywordCollection : IEnumerable
    {
        private readonly List<string> keywords = new List<string>();
        private string defaultKeyword;

        internal KeywordCollection() { }

        /// <summary>Adds a keyword (its global and local name).</summary>
        public void Add(string globalName)
        {
            if (string.IsNullOrWhiteSpace(globalName) || globalName.Contains(" "))
                throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            keywords.Add(globalName);
        }

        /// <summary>The keyword Enter picks; must be one of the added keywords.</summary>
        public string Default
        {
            get => defaultKeyword;
            set
            {
                if (value != null && !keywords.Contains(value))
                    throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                defaultKeyword = value;
            }
        }

        internal int Count => keywords.Count;

        public IEnumerator GetEnumerator() => keywords.GetEnumerator();

        internal IList<string> Names => keywords;

        /// <summary>
        /// The keyword the typed text names: a leading "_" is dropped, then the text must equal a
        /// keyword or be the start of exactly one, case-insensitively. Null when none.
        /// </summary>
        internal string Match(string text)
        {
            if (string.IsNullOrEmpty(text) || keywords.Count == 0) return null;
            var t = text.Trim();
            if (t.StartsWith("_")) t = t.Substring(1);
            if (t.Length == 0) return null;
            var exact = keywords.FirstOrDefault(k => string.Equals(k, t, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
            var starts = keywords.Where(k => k.StartsWith(t, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? starts[0] : null;
        }
    }

    /// <summary>Base of all prompt options.</summary>
    public partial class PromptOptions
    {
        private readonly KeywordCollection keywords = new KeywordCollection();

        protected PromptOptions(string message) { Message = message; }

        /// <summary>The prompt text.</summary>
        public string Message { get; set; }

        /// <summary>The keywords accepted besides the prompt's own input.</summary>
        public KeywordCollection Keywords => keywords;

        /// <summary>Whether the keywords are shown after the message.</summary>
        public bool AppendKeywordsToMessage { get; set; } = true;

        /// <summary>Sets a message that already shows the keywords, and the keywords (space separated).</summary>
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            foreach (var k in (globalKeywords ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                keywords.Add(k);
            AppendKeywordsToMessage = false;
        }

        /// <summary>The default shown as " &lt;…&gt;" and returned on Enter, or null.</summary>
        internal virtual string DefaultDisplay => Keywords.Default;
    }

    /// <summary>Options of prompts made through the editor.</summary>
    public partial class PromptEditorOptions : PromptOptions
    {
        protected PromptEditorOptions(string message) : base(message) { }
    }

    /// <summary>Options of GetPoint.</summary>
    public partial class PromptPointOptions : PromptEditorOptions
    {
        public PromptPointOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    /// <summary>Options of GetEntity.</summary>
    public partial class PromptEntityOptions : PromptEditorOptions
    {
        private readonly List<KeyValuePair<Type, bool>> allowedClasses = new List<KeyValuePair<Type, bool>>();

        public PromptEntityOptions(string message) : base(message) { }
        public PromptEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords)
        {
            SetMessageAndKeywords(messageAndKeywords, globalKeywords);
        }

        internal string RejectMessage { get; private set; }

        /// <summary>Accepts entities of <paramref name="type"/> (exactly, or also derived types when <paramref name="exactMatch"/> is false).</summary>
        public void AddAllowedClass(Type type, bool exactMatch)
        {
            if (RejectMessage == null)
                throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.NotApplicable);
            if (type == null)
                throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            allowedClasses.Add(new KeyValuePair<Type, bool>(type, exactMatch));
        }

        /// <summary>The message shown when a picked entity is of a class not allowed.</summary>
        public void SetRejectMessage(string message) { RejectMessage = message ?? ""; }

        internal bool IsAllowed(Entity entity)
        {
            if (allowedClasses.Count == 0) return true;
            var t = entity.GetType();
            foreach (var pair in allowedClasses)
            {
                if (pair.Value ? t == pair.Key : pair.Key.IsAssignableFrom(t))
                    return true;
            }
            return false;
        }
    }

    /// <summary>Options of GetString.</summary>
    public partial class PromptStringOptions : PromptEditorOptions
    {
        public PromptStringOptions(string message) : base(message) { }
    }

    /// <summary>Options of GetKeywords.</summary>
    public partial class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
    }

    /// <summary>Options of the numeric prompts.</summary>
    public partial class PromptNumericalOptions : PromptEditorOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        internal bool UseDefaultValue { get; set; }
    }

    /// <summary>Options of GetDouble.</summary>
    public partial class PromptDoubleOptions : PromptNumericalOptions
    {
        private double defaultValue;
        public PromptDoubleOptions(string message) : base(message) { }

        /// <summary>The value Enter gives (setting it makes Enter give it).</summary>
        public double DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        internal override string DefaultDisplay => UseDefaultValue ? HostFormat.Number(defaultValue) : null;
    }

    /// <summary>Options of GetInteger.</summary>
    public partial class PromptIntegerOptions : PromptNumericalOptions
    {
        private int defaultValue;
        public PromptIntegerOptions(string message) : base(message) { }

        /// <summary>The value Enter gives (setting it makes Enter give it).</summary>
        public int DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        internal override string DefaultDisplay => UseDefaultValue ? defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    /// <summary>Options of GetDistance.</summary>
    public partial class PromptDistanceOptions : PromptNumericalOptions
    {
        private double defaultValue;
        public PromptDistanceOptions(string message) : base(message) { }

        /// <summary>The value Enter gives (setting it makes Enter give it).</summary>
        public double DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        internal override string DefaultDisplay => UseDefaultValue ? HostFormat.Number(defaultValue) : null;
    }

    /// <summary>Options of GetAngle (angles in radians; typed in degrees).</summary>
    public partial class PromptAngleOptions : PromptNumericalOptions
    {
        private double defaultValue;
        public PromptAngleOptions(string message) : base(message) { }

        /// <summary>The angle (radians) Enter gives (setting it makes Enter give it).</summary>
        public double DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        internal override string DefaultDisplay => UseDefaultValue ? HostFormat.Number(defaultValue * 180.0 / Math.PI) : null;
    }

    /// <summary>Options of GetSelection.</summary>
    public partial class PromptSelectionOptions
    {
        public PromptSelectionOptions() { }

        /// <summary>The prompt shown while objects are added.</summary>
        public string MessageForAdding { get; set; }
        /// <summary>Ends the selection after the first successful pick or window.</summary>
        public bool SingleOnly { get; set; }
    }

    /// <summary>Result of a prompt.</summary>
    public partial class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult ?? "";
        }

        /// <summary>How the prompt ended.</summary>
        public PromptStatus Status { get; }

        /// <summary>The keyword or text typed.</summary>
        public string StringResult { get; }

        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    /// <summary>Result of GetPoint / AcquirePoint.</summary>
    public partial class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) { Value = value; }
        public Point3d Value { get; }
    }

    /// <summary>Result of GetDouble / GetDistance / GetAngle.</summary>
    public partial class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult) { Value = value; }
        public double Value { get; }
    }

    /// <summary>Result of GetInteger.</summary>
    public partial class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string stringResult, int value) : base(status, stringResult) { Value = value; }
        public int Value { get; }
    }

    /// <summary>Result of GetEntity.</summary>
    public partial class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d pickedPoint) : base(status, stringResult)
        {
            ObjectId = id;
            PickedPoint = pickedPoint;
        }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    /// <summary>Result of the selection methods.</summary>
    public partial class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, "") { Value = value; }
        /// <summary>The selected objects (null unless Status is OK).</summary>
        public SelectionSet Value { get; }
    }

    /// <summary>Number formatting of the stand-in's prompts (stand-in internal).</summary>
    internal static class HostFormat
    {
        internal static string Number(double v) => Math.Round(v, 4).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
    }
}
