// Watches the marker after the last item and asks the component for the next page when it
// scrolls into view, inside the element named by elementRef or else the viewport.
export function initialize(lastItemIndicator, componentInstance, elementRef) {
    const root = elementRef ? document.querySelector(elementRef) : null;
    const observer = new IntersectionObserver(async entries => {
        for (const entry of entries) {
            if (entry.isIntersecting) {
                observer.unobserve(lastItemIndicator);
                await componentInstance.invokeMethodAsync('LoadMoreItems', false);
                observer.observe(lastItemIndicator);
            }
        }
    }, { root, rootMargin: '0px 0px 200px 0px' });
    observer.observe(lastItemIndicator);

    return {
        dispose: () => observer.disconnect()
    };
}
