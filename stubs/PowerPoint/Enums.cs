// Stand-in for the Office automation library (Microsoft.Office.Core and
// Microsoft.Office.Interop.PowerPoint): the enumerations that the project names, and those the
// stand-in needs to describe a deck.

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2,
    }

    public enum MsoShapeType
    {
        msoAutoShape = 1,
        /// <summary>
        /// Numbers run on from 1 here, unlike Office, where msoChart is 3 and msoGroup 6.
        /// </summary>
        msoChart,
        msoGroup,
        msoLine,
        msoPicture,
        msoPlaceholder,
        msoTable,
        msoTextBox,
    }

    public enum MsoAutoShapeType
    {
        msoShapeMixed = -2,
        msoShapeNotPrimitive = 138,
    }

    public enum MsoBackgroundStyleIndex
    {
        msoBackgroundStyleNotAPreset = 0,
    }

    public class TextRange2
    {
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsJPG = 17,
    }

    public enum PpMediaTaskStatus
    {
        ppMediaTaskStatusNone,
        ppMediaTaskStatusInProgress,
        ppMediaTaskStatusQueued,
        ppMediaTaskStatusDone,
        ppMediaTaskStatusFailed,
    }

    public enum PpPlaceholderType
    {
        /// <summary>
        /// In Office ppPlaceholderObject is 7 and ppPlaceholderBody 2.
        /// </summary>
        ppPlaceholderObject,
        ppPlaceholderTitle,
        ppPlaceholderCenterTitle,
        ppPlaceholderSubtitle,
        ppPlaceholderBody,
    }

    public enum MsoAnimTriggerType
    {
        msoAnimTriggerMixed = -1,
        msoAnimTriggerNone = 0,
        msoAnimTriggerOnPageClick,
        msoAnimTriggerWithPrevious,
        msoAnimTriggerAfterPrevious,
        msoAnimTriggerOnShapeClick,
        msoAnimTriggerOnMediaBookmark,
    }

    /// <summary>
    /// The transitions the stand-in names; any other transition of a deck reads as mixed.
    /// </summary>
    public enum PpEntryEffect
    {
        ppEffectMixed = -2,
        ppEffectNone = 0,
        /// <summary>
        /// Office numbers these effects differently, with ppEffectCut as 257.
        /// </summary>
        ppEffectCut,
        ppEffectCover,
        ppEffectDissolve,
        ppEffectFade,
        ppEffectPush,
        ppEffectRandom,
        ppEffectSplit,
        ppEffectWipe,
        ppEffectZoom,
    }

    public enum PpSoundEffectType
    {
        ppSoundNone,
        ppSoundStopPrevious,
        ppSoundFile,
    }

    public enum PpTransitionSpeed
    {
        ppTransitionSpeedSlow = 1,
        ppTransitionSpeedMedium,
        ppTransitionSpeedFast,
    }

    public enum PpSlideLayout
    {
        ppLayoutCustom = 32,
    }
}
