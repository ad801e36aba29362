// Namespaces that files of the add-in name in using directives; their types live in
// DALNORIA.Vantage.AddIn.
namespace DALNORIA.Vantage.Data { }
namespace DALNORIA.Vantage.ScreenBuilder { }
namespace DALNORIA.Vantage.Core.Util { }
namespace DALNORIA.Vantage.VantageData { }
namespace DALNORIA.Vantage.AddIn.VantageDBSvc { }
namespace DALNORIA.CalcBuilder.BusinessLogic { }
namespace DALNORIA.Framework { }
namespace VantageData { }
