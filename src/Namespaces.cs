// Namespaces that the services import and that hold no type of this library.
namespace _5net.DB.Models.Cen.Context { }
namespace _5net.DB.Models.Cen.DbOmegaCentral { }
namespace _5net.DB.Models.Cen.NotMapped { }
namespace _5net8.ApiCalls.Models { }
namespace _5net8.ApiCalls.Models.Api { }
namespace _5net8.ApiCalls.Models.Base.DbContextModels { }
namespace _5net8.ApiCalls.Models.Base.ViewModels { }
namespace _5net8.ApiCalls.Models.PressingFlow.Tracking { }
namespace _5net8.ApiCalls.Models.Tracking.Category { }
namespace _5net8.DB.Models.dbo { }
