// The host's start: the engine joins the plug-in, and a fresh database gets the plug-in installed and sample data.
using Autofac.Extensions.DependencyInjection;
using Example;
using Nop.Core.Infrastructure;

var builder = WebApplication.CreateBuilder(args);
var engine = EngineContext.Create();
engine.ConfigureServices(builder.Services, builder.Configuration);
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory(engine.RegisterDependencies));

var app = builder.Build();
engine.ConfigureRequestPipeline(app);
SampleData.InstallOnFreshDatabase(app.Services);
app.Run();

public partial class Program
{
}
