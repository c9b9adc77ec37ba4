// The namespaces of 019 that the linked SuiteFileOrchestration.cs imports without using them.
namespace Valrebex.WPF.Views.Report.Designer { }
namespace Valrebex.WPF.Views.Report.Persistence { }
namespace Valrebex.WPF.Views.Utilities.Configuration { }
