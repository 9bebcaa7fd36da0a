// Writes an HTML response into the viewer's sandboxed iframe; relative links resolve against baseUrl.
export function setIframeContent(iframe, html, baseUrl) {
    if (!iframe) return;
    let content = html || "";
    if (baseUrl && !/<base\s/i.test(content)) {
        const base = `<base href="${baseUrl.replace(/"/g, "&quot;")}">`;
        content = /<head[^>]*>/i.test(content) ? content.replace(/<head[^>]*>/i, m => m + base) : base + content;
    }
    iframe.srcdoc = content;
}
