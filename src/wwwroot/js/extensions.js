// Browser helpers that the client calls through JS interop.
window.extensions = {
    // Widens the board's issue search while its list is open.
    ExpandedWidth: (isOpen, selector) => {
        const element = document.querySelector(selector);
        const container = element && element.closest('.search-container');
        if (container) container.style.width = isOpen ? '400px' : '';
    },
    // Copies the key of the open issue.
    CopyToClipboard: () => {
        const title = document.querySelector('.titleLink');
        if (title && navigator.clipboard) navigator.clipboard.writeText(title.innerText.trim());
    },
    downloadFile: (url, name) => {
        const link = document.createElement('a');
        link.href = url;
        link.download = name || '';
        document.body.appendChild(link);
        link.click();
        link.remove();
    }
};

// The component that hears about edits in the editors (TinyIsModified).
window.registerDotnetReference = reference => { window.dotnetReference = reference; };
