// Namespaces of the UI assembly that the sources name in using directives only
// (DesktopAlertManager.cs: Solvelin.Ace.UI.Mail; AlertEditor.cs: Solvelin.Ace.UI.Properties).
namespace Solvelin.Ace.UI.Mail { }
namespace Solvelin.Ace.UI.Properties { }
