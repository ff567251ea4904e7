// Namespaces of the Lanralin library that the sources name in using lines only.
namespace Lanralin.AceSpreadOld { }
namespace Lanralin.AltoLang { }
namespace Lanralin.AltoLang.Evaluators { }
namespace Lanralin.Client { }
namespace Lanralin.Common { }
namespace Lanralin.ConfigurationHandling { }
namespace Lanralin.Drawing { }
namespace Lanralin.Elements { }
namespace Lanralin.Resources { }
namespace Lanralin.WinUtility { }
