/*
 * Boots a Blazor web app with interactive server rendering, static assets and antiforgery, and
 * registers ApplicationStorage as the IApplicationStorage service.
 */
using Example;
using LibApplicationStorage.Client;
using LibApplicationStorage.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// Scoped gives each interactive server circuit its own storage instance.
builder.Services.AddScoped<IApplicationStorage, ApplicationStorage>();

WebApplication app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
