/*
 * A ScrollView subclass that adds no members; it can still be told apart from ScrollView by its
 * type.
 */
namespace ElraLor.Controls
{
    public class ScrollViewNoBounce : Xamarin.Forms.ScrollView
    {
    }
}
