using Xamarin.Forms;
using Xamarin.Forms.Internals;
class Probe
{
    void M(Entry e, Label l, ListView lv)
    {
        ((IVisualElementController)e).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        ((IElementController)e).SetValueFromRenderer(Entry.TextProperty, "x");
        new TapGestureRecognizer().SendTapped(l);
        var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
        var g = items.GetGroup(0); var h = g.HeaderContent; var c = items[0];
    }
}
