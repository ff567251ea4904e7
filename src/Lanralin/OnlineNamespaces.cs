// Namespaces of the Lanralin library that the broker code names in using lines only.
namespace Lanralin.Mapping { }
namespace Lanralin.OnlineClient { }
