// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
export function scrollToElement(id) {
    document.getElementById(id)?.scrollIntoView({ behavior: "smooth", block: "start" });
}

export function addStylesheet(href) {
    if ([...document.querySelectorAll("link[rel=stylesheet]")].some(l => l.getAttribute("href") === href)) return;
    const link = document.createElement("link");
    link.rel = "stylesheet";
    link.href = href;
    document.head.appendChild(link);
}

