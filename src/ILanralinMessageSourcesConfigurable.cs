/*
 * Contract for objects exposing editable message control properties.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public interface ILanralinMessageSourcesConfigurable
    {
        AceMessagesControlProperties Props { get; set; }
    }
}
