/*
 * Choices for how many latest messages to show; each value equals the message count it stands for,
 * and each carries an image, display name and description.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum TopMessages
    {
        /// <summary>
        /// AllMessages uses int.MaxValue, so taken as a count it exceeds any real list length.
        /// </summary>
        [EnumDisplayName("כל ההודעות")]
        [GlobalizedDescription("כל ההודעות")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.allMsg.png;Mzi")]
        AllMessages = int.MaxValue,

        [GlobalizedDescription("1 הודעות")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.1Msg.png;Mzi")]
        [EnumDisplayName("הודעה אחת")]
        OneMessage = 1,

        [GlobalizedDescription("3 הודעות")]
        [EnumDisplayName("3 הודעות")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.3Msg.png;Mzi")]
        ThreeMessages = 3,

        [GlobalizedDescription("5 הודעות")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.5Msg.png;Mzi")]
        [EnumDisplayName("5 הודעות")]
        FiveMessages = 5,

        [GlobalizedDescription("10 הודעות")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.10Msg.png;Mzi")]
        [EnumDisplayName("10 הודעות")]
        TenMessages = 10,

        [GlobalizedDescription("20 הודעות")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.20 msg.png;Mzi")]
        [EnumDisplayName("20 הודעות")]
        TwentyMessages = 20,
    }
}
