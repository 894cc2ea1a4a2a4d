// Stand-in for Android.Renderscripts (Mono.Android): the image-processing runtime used for blurring; it leaves images as they are.
using Android.Content;
using Android.Graphics;

namespace Android.Renderscripts
{
    /// <summary>
    /// A RenderScript context.
    /// </summary>
    public class RenderScript : Java.Lang.Object
    {
        private RenderScript()
        {
        }

        /// <summary>Creates a context.</summary>
        public static RenderScript Create(Context ctx)
        {
            return new RenderScript();
        }
    }

    /// <summary>
    /// Base of RenderScript objects.
    /// </summary>
    public class BaseObj : Java.Lang.Object
    {
        internal BaseObj()
        {
        }
    }

    /// <summary>
    /// The type of one cell of an allocation.
    /// </summary>
    public class Element : BaseObj
    {
        private Element()
        {
        }

        /// <summary>Four unsigned bytes (RGBA).</summary>
        public static Element U8_4(RenderScript rs)
        {
            return new Element();
        }
    }

    /// <summary>
    /// The shape of an allocation.
    /// </summary>
    public class Type : BaseObj
    {
        internal Type()
        {
        }
    }

    /// <summary>
    /// Memory for RenderScript, here the size of a bitmap.
    /// </summary>
    public class Allocation : BaseObj
    {
        private Allocation(Type type)
        {
            Type = type;
        }

        /// <summary>The allocation's shape.</summary>
        public Type Type { get; }

        /// <summary>Creates an allocation holding the bitmap.</summary>
        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b)
        {
            return new Allocation(new Type());
        }

        /// <summary>Creates an empty allocation of the shape.</summary>
        public static Allocation CreateTyped(RenderScript rs, Type type)
        {
            return new Allocation(type);
        }

        /// <summary>Copies the allocation into the bitmap.</summary>
        public void CopyTo(Bitmap b)
        {
        }
    }

    /// <summary>
    /// A RenderScript program.
    /// </summary>
    public class Script : BaseObj
    {
        internal Script()
        {
        }
    }

    /// <summary>
    /// A built-in RenderScript program.
    /// </summary>
    public abstract class ScriptIntrinsic : Script
    {
        internal ScriptIntrinsic()
        {
        }
    }

    /// <summary>
    /// The built-in blur.
    /// </summary>
    public sealed class ScriptIntrinsicBlur : ScriptIntrinsic
    {
        private ScriptIntrinsicBlur()
        {
        }

        /// <summary>Creates the blur for elements of the given type.</summary>
        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e)
        {
            return new ScriptIntrinsicBlur();
        }

        /// <summary>Sets the blur radius, above 0 and at most 25.</summary>
        public void SetRadius(float radius)
        {
        }

        /// <summary>Sets the input allocation.</summary>
        public void SetInput(Allocation ain)
        {
        }

        /// <summary>Runs the blur into the output allocation.</summary>
        public void ForEach(Allocation aout)
        {
        }
    }
}
