/*
 * Names the switches whose Enabled state the region code reads through FeatureHotkey.Get:
 * AutogenerateRegion decides whether regions are generated at all, and RegionAddMethodParameters
 * and RegionSplitMethodNames decide how a region name is built.
 */
namespace CR_Commenter
{
    /// <summary>
    /// Hotkeys and option switches, looked up through FeatureHotkey.Get.
    /// </summary>
    public enum HotkeyType
    {
        AddBlockComment,
        ForceCommentBlock,
        AllowReplacingComments,
        AllowCommentDoubleClick,
        AddParameters,
        OnlyMethodParameters,
        DoNotUseFullParameterNames,
        AutogenerateXmlComments,
        OnlyPublicXmlComments,
        AddXmlCommentParameters,
        GenerateUsingDirectives,
        AddNamespace,
        /// <summary>
        /// GenerateRegionBlocks checks this first and returns at once when it is not enabled.
        /// </summary>
        AutogenerateRegion,
        AutogenerateAllRegions,
        RegionSplitMethodNames,
        RegionAddMethodParameters,
        ToggleExpandingSelection,
        ToggleExpandingEverything,
        UpdateAllCommentsForWholeFile,
        ForceHeaderUpdate,
        GenerateXUnitTests,
        GenerateNUnitTests,
        ForceRemoveAllComments,
        ObfuscateWholeFile,
    }
}
