/// <summary>
/// An Always/Never/Ask choice with display descriptions, and a three-state True/False/Default
/// setting.
/// </summary>
public enum RelatedItemsOptions
{
    [System.ComponentModel.Description("תמיד")]
    Always, [System.ComponentModel.Description("לא")]
    Never, [System.ComponentModel.Description("שאל")]
    Ask
}

public enum TresValues
{
    True,
    False,
    Default,
}
