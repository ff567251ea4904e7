// Namespaces of the core library that the sources name only in using lines.
namespace Lanralin.Core.Wizard { }
namespace Lanralin.Core.Magic { }
