using System.Windows.Controls;

namespace WinWELNEFENClient.CustomControls
{
    /// <summary>
    /// The name label of a conversation or contact in a list the search box filters.
    /// </summary>
    public class SearchableTextControl : Label
    {
    }
}
