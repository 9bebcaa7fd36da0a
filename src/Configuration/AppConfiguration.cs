/*
 * Holds the link targets for reporting an issue, the company website and the source repository,
 * with defaults that settable properties allow replacing.
 */
namespace Solvelia.Components.Configuration;

public class AppConfiguration
{
    public string ReportIssueUrl { get; set; } =
        "https://code.example/vendor/app/issues/new?template=bug_report.md";

    public string CompanyWebsite { get; set; } = "https://www.vendor.example";

    public string GitHubUrl { get; set; } = "https://code.example/vendor/app";
}
