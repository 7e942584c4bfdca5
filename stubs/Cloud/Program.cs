// Stand-in for SendGrid's mail-send API and, as their routes are added, the back end's cloud services (web API,
// config server, blob storage): one ASP.NET Core program on 127.0.0.1 (port from appsettings.json or --urls).
using Cloud;
using Microsoft.AspNetCore.Builder;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

app.MapSendGrid();
app.MapWebApi();
app.MapConfigServer();
app.MapBlobStorage();

app.Run();
