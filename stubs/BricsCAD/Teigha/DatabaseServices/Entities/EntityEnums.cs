// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
// The enumerations used with the entities.
using System;

namespace Teigha.DatabaseServices
{
    /// <summary>Which operand(s) of IntersectWith may be extended.</summary>
    public enum Intersect
    {
        OnBothOperands = 0,
        ExtendThis = 1,
        ExtendArgument = 2,
        ExtendBoth = 3
    }

    public enum BooleanOperationType
    {
        BoolUnite = 0,
        BoolIntersect = 1,
        BoolSubtract = 2
    }

    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9
    }

    public enum ContentType
    {
        NoneContent = 0,
        BlockContent = 1,
        MTextContent = 2,
        ToleranceContent = 3
    }

    [Flags]
    public enum HatchLoopTypes
    {
        Default = 0,
        External = 1,
        Polyline = 2,
        Derived = 4,
        Textbox = 8,
        Outermost = 16
    }

    /// <summary>BricsCAD's names: a plain hatch is NormalHatchObject.</summary>
    public enum HatchObjectType
    {
        NormalHatchObject = 0,
        GradientObject = 1
    }

    public enum HatchPatternType
    {
        UserDefined = 0,
        PreDefined = 1,
        CustomDefined = 2
    }

    public enum LeaderDirectionType
    {
        UnknownLeader = 0,
        LeftLeader = 1,
        RightLeader = 2,
        TopLeader = 3,
        BottomLeader = 4
    }

    public enum TextAlignmentType
    {
        LeftAlignment = 0,
        CenterAlignment = 1,
        RightAlignment = 2
    }

    public enum TextAttachmentType
    {
        AttachmentTopOfTop = 0,
        AttachmentMiddleOfTop = 1,
        AttachmentBottomOfTop = 2,
        AttachmentBottomOfTopLine = 3,
        AttachmentMiddle = 4,
        AttachmentMiddleOfBottom = 5,
        AttachmentBottomOfBottom = 6,
        AttachmentBottomLine = 7,
        AttachmentAllLine = 8
    }

    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1,
        TextRight = 2,
        TextAlign = 3,
        TextMid = 4,
        TextFit = 5
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3
    }

    public enum CellAlignment
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9
    }

    /// <summary>Entity line weight (hundredths of a millimetre, or ByLayer/ByBlock/default).</summary>
    public enum LineWeight
    {
        /// <summary>
        /// Only these six weights are declared in this stub, while the library's LineWeight enum
        /// also lists the other standard weights, such as LineWeight013 and LineWeight211.
        /// </summary>
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight025 = 25,
        LineWeight050 = 50
    }
}
