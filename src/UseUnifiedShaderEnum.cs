/// <summary>
/// Offers a three-way choice: Default, or an explicit Yes or No.
/// </summary>
public enum UseUnifiedShaderEnum
{
    Default,
    Yes,
    No,
}
