// Namespaces that this project's using lines name and that hold no type of this program.
namespace Application.Filters { }
namespace Application.Interfaces.Repositories { }
namespace Application.Interfaces.Services { }
namespace Application.MessageHandler { }
namespace Application.Models.Paystack { }
namespace Application.Models.VehicleRoadServices { }
namespace Application.Response { }
