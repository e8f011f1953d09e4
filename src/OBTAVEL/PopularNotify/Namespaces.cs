// Namespaces that the PopularNotify files import and use nothing from.
namespace OBTAVEL.BasementService { }
namespace OBTAVEL.NetworkRequest { }
namespace OBTAVEL.Tools { }
namespace OBTAVEL.Utilities { }
