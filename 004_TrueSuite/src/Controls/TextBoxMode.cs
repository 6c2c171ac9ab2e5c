/*
 * Selects one of two uses of a text box: input or search.
 */
namespace TrueSuite.Controls
{
    public enum TextBoxMode
    {
        InputMode,
        SearchMode
    }
}
