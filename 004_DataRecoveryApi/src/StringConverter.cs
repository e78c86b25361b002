/// <summary>
/// An internal class with only an empty constructor and no state.
/// </summary>
internal class StringConverter
{
    public StringConverter()
    {
    }
}
