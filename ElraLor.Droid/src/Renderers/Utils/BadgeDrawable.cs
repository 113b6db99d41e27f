/*
 * BadgeDrawable draws a small filled circle near the top-right of its canvas, but only after
 * SetVisible(true). SetVisible triggers a redraw. ResourceManagerEx maps a file name to an integer
 * constant by reflection over the public fields of a given type.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Math = System.Math;

namespace ElraLor.Droid.Renderers.Utils
{
    public class BadgeDrawable : Drawable
    {
        Paint mBadgePaint;

        bool mWillDraw;

        public override int Opacity
        {
            get
            {
                return 100;
            }
        }

        public override void Draw(Canvas canvas)
        {
            if (!mWillDraw)
            {
                return;
            }

            Rect r = canvas.ClipBounds;
            float w = r.Right - r.Left;

            // Example: 60 × 60 clip bounds give 60/2 − 10 = 20, halved to 10. The circle has
            // radius 10 and centre (50, 10), touching the right edge and the top.
            float radius = Math.Min(w, r.Bottom - r.Top) / 2 - 10;
                radius = radius / 2;

            float padding = w - radius;

            canvas.DrawCircle(padding, radius, radius, mBadgePaint);
        }

        public override void SetAlpha(int alpha)
        {

        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {

        }

        public void SetVisible(bool visible)
        {
            mWillDraw = visible;

            // Requests a redraw so the new visibility shows.
            InvalidateSelf();
        }

        public BadgeDrawable(Context context)
        {
            mBadgePaint = new Paint();
            mBadgePaint.Color = Android.Graphics.Color.ParseColor("#E43E5C");
            mBadgePaint.AntiAlias = true;
            mBadgePaint.SetStyle(Paint.Style.Fill);
        }

    }



    internal static class ResourceManagerEx
    {
        internal static int IdFromTitle(string title, Type type)
        {
            // Strips folder and extension, so "icons/home.png" gives "home".
            string filename = Path.GetFileNameWithoutExtension(title);
            int Id = GetId(type, filename);
            return Id;
        }

        private static int GetId(Type type, string propertyName)
        {
            var fieldInfos = type.GetFields();
            // Matches the field name exactly and case-sensitively; only public fields are
            // searched.
            var field = (from p in fieldInfos select p).FirstOrDefault(p => p.Name == propertyName);
            if (field != null)
            {
                // The type object is passed as the instance, which reflection ignores for static
                // fields. A field whose value isn't an int makes the cast throw, and no match
                // returns 0.
                return (int)(field.GetValue(type));
            }
            else
                return 0;
        }

    }

}
