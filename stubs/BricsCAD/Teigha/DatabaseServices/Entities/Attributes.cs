// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public partial class DBText
    {
        /// <summary>Copies the text properties (and layer/colour/linetype) of another text.</summary>
        internal void CopyTextFrom(DBText o)
        {
            position = o.position;
            alignmentPoint = o.alignmentPoint;
            height = o.height;
            rotation = o.rotation;
            widthFactor = o.widthFactor;
            textString = o.textString;
            textStyleId = o.textStyleId;
            horizontalMode = o.horizontalMode;
            verticalMode = o.verticalMode;
            normal = o.normal;
        }
    }

    /// <summary>An attribute definition in a block: a tag with a default text, prompt and flags.</summary>
    public partial class AttributeDefinition : DBText
    {
        private string tag = "";
        private string prompt = "";
        private bool constant;
        private bool invisible;
        private bool verifiable;
        private bool preset;

        public AttributeDefinition() { }

        public string Tag
        {
            get { return tag; }
            set { AssertWriteEnabled(); tag = value ?? ""; }
        }

        public bool Constant
        {
            get { return constant; }
            set { AssertWriteEnabled(); constant = value; }
        }

        public bool Invisible
        {
            get { return invisible; }
            set { AssertWriteEnabled(); invisible = value; }
        }
    }

    /// <summary>An attribute of a block reference: a tag and its text, placed in world coordinates.</summary>
    public partial class AttributeReference : DBText
    {
        private string tag = "";
        private bool invisible;
        private bool isConstant;

        public AttributeReference() { }

        public string Tag
        {
            get { return tag; }
            set { AssertWriteEnabled(); tag = value ?? ""; }
        }

        public bool Invisible
        {
            get { return invisible; }
            set { AssertWriteEnabled(); invisible = value; }
        }

        /// <summary>
        /// Takes the definition's tag, text, text properties, layer, colour, linetype and flags, then places
        /// them with blockTransform (the insert's BlockTransform).
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            AssertWriteEnabled();
            if (attributeDefinition == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            CopyTextFrom(attributeDefinition);
            tag = attributeDefinition.Tag;
            invisible = attributeDefinition.Invisible;
            isConstant = attributeDefinition.Constant;
            if (attributeDefinition.Layer.Length > 0) Layer = attributeDefinition.Layer;
            ColorIndex = attributeDefinition.ColorIndex;
            Linetype = attributeDefinition.Linetype;
            TransformCore(Aff.Of(blockTransform));
        }
    }
}
