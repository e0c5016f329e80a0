/*
 * Turns one or two float ratios into an ARGB colour by rotating the hue of DefaultColor. Each
 * ratio that is NaN is skipped, so the ErrorColor the outputs start from shows through. The base
 * class runs the main ratio and then the sub ratio through two hooks. LoopHueAlpha uses the sub
 * ratio as alpha, and LoopHueLight uses it to lower saturation and value.
 */
namespace PelsaVan.Drawing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.Serialization;

    [Serializable, KnownType("GetKnownTypes")]
    public abstract class DataColoring : PelsaVan.ComponentModel.PelsaVanCore.NonElement
    {
        public static Color ToColor(ColoringMethod method, float main, float sub)
        {
            byte a, r, g, b;
            // The delegate fills the four channels through out parameters, which are then packed
            // into one Color.
            method(main, sub, out a, out r, out g, out b);
            var color = Color.FromArgb(a, r, g, b);
            return color;
        }

        public void Method(float ratio, float ratioSub, out byte a, out byte r, out byte g, out byte b)
        {
            // Seeding with ErrorColor is the fallback: any channel a hook does not write keeps the
            // error value, so base-class output with both ratios NaN is opaque black.
            a = _error.A;
            r = _error.R;
            g = _error.G;
            b = _error.B;
            MethodCore(ratio, ratioSub, ref a, ref r, ref g, ref b);
        }
        protected virtual void MethodCore(float ratio, float ratioSub, ref byte a, ref byte r, ref byte g, ref byte b)
        {
            // Main runs before sub, so a channel written by both hooks takes the sub result.
            if (!float.IsNaN(ratio))
                MethodCoreMain(ratio, ref a, ref r, ref g, ref b);
            if (!float.IsNaN(ratioSub))
                MethodCoreSub(ratioSub, ref a, ref r, ref g, ref b);
        }
        protected virtual void MethodCoreMain(float validRatioMain, ref byte a, ref byte r, ref byte g, ref byte b) { }
        protected virtual void MethodCoreSub(float validRatioSub, ref byte a, ref byte r, ref byte g, ref byte b) { }

        protected static int ToColorValue(float ratio, int max, int min)
        {
            // Linear interpolation truncated toward zero: ratio 0.5, max 255, min 0 gives 127.
            // Here max may be below min, so the result falls as the ratio rises.
            return min + (int)(ratio * (max - min));
        }

        public virtual object Data { get { return null; } set { } }
        public float MaxHue { 
            get { return _max_hue; } 
            set { _max_hue = PelsaVan.TypeInference.Limit(value, 0.0F, 1.0F); } 
        }
        public Color DefaultColor { get { return _default; } set { _default = value; } }
        public Color ErrorColor { get { return _error; } set { _error = value; } }
        float _max_hue = 300.0F / 360;
        Color _default = Colors.FromHsv(0, 255, 128);
        Color _error = Color.FromArgb(255, 0, 0, 0);
        public override string ToString()
        {
            var str = this.GetType().Name + ":" + _default.ToString();
            return str;
        }
        /// <summary>
        /// Named in the KnownType attribute so data contract serialization can resolve the private
        /// subclasses.
        /// </summary>
        static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(LoopHueAlpha);
            yield return typeof(LoopHueLight);
        }

        public static DataColoring MethodLoopHueAlpha() { return new LoopHueAlpha(); }
        public static DataColoring MethodLoopHueLight() { return new LoopHueLight(); }

        [Serializable]
        private class LoopHueAlpha : DataColoring
        {
            protected override void MethodCoreMain(float validRatioMain, ref byte a, ref byte r, ref byte g, ref byte b)
            {
                var h = 0;
                int s, v;
                Colors.ToHsv(this.DefaultColor, ref h, out s, out v);
                // With the default MaxHue (about 0.833) and ratio 1, the shift is 212. The masking
                // below wraps a sum such as 100 + 212 = 312 back to 56.
                h = h + ToColorValue(validRatioMain * MaxHue, 255, 0);
                Colors.HsvtoRgb(h & 255, s, v, out r, out g, out b);
            }
            protected override void MethodCoreSub(float validRatioSub, ref byte a, ref byte r, ref byte g, ref byte b)
            {
                // A NaN sub ratio never reaches here, so alpha then stays at ErrorColor's 255.
                a = (byte)PelsaVan.TypeInference.Limit((int)(validRatioSub * 255), 0, 255);
            }
        }
        [Serializable]
        private class LoopHueLight : DataColoring
        {
            protected override void MethodCore(float ratio, float ratioSub, ref byte a, ref byte r, ref byte g, ref byte b)
            {
                if (float.IsNaN(ratio))
                    return;
                if (float.IsNaN(ratioSub))
                    ratioSub = 1;

                var h = 0;
                int s, v;
                Colors.ToHsv(this.DefaultColor, ref h, out s, out v);
                h = h + ToColorValue(ratio * MaxHue, 255, 0);
                // s = 200 with ratioSub 0.5 gives 200 - 127 = 73; value drops by at most 128, for
                // example 128 down to 64.
                s = ToColorValue(ratioSub, s - 255, s);
                v = ToColorValue(ratioSub, v - 128, v);
                Colors.HsvtoRgb(h & 255, PelsaVan.TypeInference.Limit(s, 0, 255), PelsaVan.TypeInference.Limit(v, 0, 255), out r, out g, out b);
            }
        }
    }
}
