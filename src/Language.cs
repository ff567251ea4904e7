/*
 * Interface languages, English as 1 and Hebrew as 2, each with an image resource, globalized
 * description and display name.
 */
namespace Solvelin.Ace.UI
{
    public enum Language
    {
        [AceObjectImage("Solvelin.Ace.UI.Resources.En.png;Mzi")]
        [GlobalizedDescription("En")]
        [EnumDisplayName("En")]
        English = 0x01,

        [EnumDisplayName("He")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.He.png;Mzi")]
        [GlobalizedDescription("He")]
        Hebrew = 0x02,
    }
}
