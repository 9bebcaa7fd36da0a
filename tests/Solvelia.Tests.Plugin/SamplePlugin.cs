/*
 * A minimal plugin for tests. Its manifest gives an id, a name and one stylesheet, and a component
 * tagged PluginContextPanel("Sample", "sample-icon") renders fixed text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mythetech.Framework.Infrastructure.Plugins;

namespace Solvelia.Tests.Plugin;

public class SamplePluginManifest : PluginManifest
{
    public override string Id => "sample-plugin";

    public override string Name => "Sample Plugin";

    public override IEnumerable<string> Stylesheets => ["sample.css"];
}

[PluginContextPanel("Sample", "sample-icon")]
public class SamplePanel : ComponentBase
{
    /// <summary>
    /// Renders a single text node at sequence 0, so tests can find the panel by that text.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, "Sample panel");
}
