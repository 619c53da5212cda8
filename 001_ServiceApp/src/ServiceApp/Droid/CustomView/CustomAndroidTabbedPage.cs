/*
 * Styles an AppCompat tabbed page once its native views exist. On the first "Renderer" property
 * change, it takes the pager and tab strip from the renderer's view group, colours the tab strip
 * and applies a colour selector as the tint of each tab icon. After that, the setup flag makes
 * later property changes skip this work for the same renderer instance.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

using Android.Support.Design.Widget;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V4.View;

using Xamarin.Forms.Platform.Android.AppCompat;

namespace ServiceApp.Droid.CustomView
{
    class CustomAndroidTabbedPage : TabbedPageRenderer
    {
        /// <summary>
        /// Becomes true after the first "Renderer" change, so the view lookup and tinting run only
        /// once.
        /// </summary>
        bool setup;
        ViewPager pager;
        TabLayout layout;
        private readonly Context _context;
        public CustomAndroidTabbedPage(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (setup)
                return;

            if (e.PropertyName == "Renderer")
            {
                // Assumes child 0 is the ViewPager and child 1 is the TabLayout; any other order
                // throws InvalidCastException here.
                pager = (ViewPager)ViewGroup.GetChildAt(0);
                layout = (TabLayout)ViewGroup.GetChildAt(1);
                setup = true;
                Android.Content.Res.ColorStateList csl = null;
                // Below API 23, csl stays null, so the icons get a null tint list.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                {

                    csl = this.Resources.GetColorStateList(Resource.Drawable.color_selector, _context.Theme);

                }
                for (int i = 0; i < layout.TabCount; i++)
                {
                    // The same background goes on the whole tab strip and is set again on each
                    // pass.
                    layout.SetBackgroundColor(Android.Graphics.Color.Blue);
                    Drawable icon = layout.GetTabAt(i).Icon;
                    if (icon != null)
                    {
                        // Wrapping gives a tintable drawable that SetTintList can apply the
                        // selector to.
                        icon = DrawableCompat.Wrap(icon);
                        DrawableCompat.SetTintList(icon, csl);
                    }
                }
            }
        }
    }
}
