// The TinyMCE glue of the TinyEditor component.
window.tinyMceCommentConfig = {
    menubar: false,
    height: 180,
    plugins: 'lists link',
    toolbar: 'bold italic underline | bullist numlist | link'
};

window.tinyEditor = {
    init: (id, configName) => {
        const config = (configName && window[configName]) || {
            menubar: false,
            height: 260,
            plugins: 'lists link table',
            toolbar: 'undo redo | bold italic underline | bullist numlist | link table'
        };
        tinymce.remove('#' + id);
        return tinymce.init(Object.assign({}, config, {
            selector: '#' + id,
            promotion: false,
            branding: false,
            setup: editor => editor.on('input change', () => {
                if (window.dotnetReference) window.dotnetReference.invokeMethodAsync('TinyIsModified').catch(() => { });
            })
        }));
    },
    getContent: id => {
        const editor = tinymce.get(id);
        return editor ? editor.getContent() : (document.getElementById(id) || {}).value || '';
    },
    remove: id => {
        const editor = tinymce.get(id);
        if (editor) editor.remove();
    }
};
