// Stands in for the error-reporting service that "Report a Problem" uploads to
// (WinWELNEFENClient/src/ErroreportingServiceReference, endpoint in the client's App.config).
// It answers the SOAP 1.1 call SaveErrorReport of a basicHttpBinding at /ErrorReportingService.svc:
// the zip is stored in the temporary folder as ErrorReport-<id>.zip, the other fields beside it as
// ErrorReport-<id>.txt (one a line), and "REPORT <zip file> <email>" is printed on stdout.
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

static class ErrorReportingService
{
    public static void Map(WebApplication app)
    {
        XNamespace tempuri = "http://tempuri.org/";
        app.MapPost("/ErrorReportingService.svc", async (HttpRequest request) =>
        {
            XElement call = XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync()).Descendants(tempuri + "SaveErrorReport").Single();
            string Field(string name) => (string?)call.Element(tempuri + name) ?? "";
            string file = Path.Combine(Path.GetTempPath(), "ErrorReport-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(file + ".zip", Convert.FromBase64String(Field("errorReportZip")));
            File.WriteAllLines(file + ".txt", new[] { Field("appName"), Field("fromEmail"), Field("errorDecsription") });
            Console.WriteLine("REPORT " + file + ".zip " + Field("fromEmail"));
            return Results.Text("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><SaveErrorReportResponse xmlns=\"http://tempuri.org/\">"
                + "<SaveErrorReportResult>true</SaveErrorReportResult></SaveErrorReportResponse></s:Body></s:Envelope>", "text/xml; charset=utf-8");
        });
    }
}
