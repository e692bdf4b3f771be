namespace CR_Commenter
{
    /// <summary>
    /// Option switches looked up through FeatureHotkey.Get; the code in this document reads only
    /// the region-related entries.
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
