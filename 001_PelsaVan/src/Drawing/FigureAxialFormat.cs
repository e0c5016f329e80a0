/*
 * Holds the drawing settings for one axis of a figure: the axis and scale-line pens, the label and
 * value text styles, a label offset, option flags and a number format. It serializes itself by
 * hand, stores the pens as PenData and rebuilds Pen objects on load. It owns the pens and text
 * styles, which Dispose releases. ToStringMethod picks the function that turns axis values into
 * text.
 */
namespace PelsaVan.Drawing
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
    using System.Security.Permissions;
    using System.Runtime.Serialization;
    using PelsaVan.Text;
    using PelsaVan.Runtime.Serialization;
    using PelsaVan.ComponentModel;

    [Serializable]
    [KnownType(typeof(PenData))]
    public sealed class FigureAxialFormat : PelsaVanCore.NonElement, ISerializable, IDisposable
    {
        private const string __options = "Options";
        private const string __label_offset = "LabelOffset";
        private const string __pen_axi = "Line";
        private const string __pen_scale = "ScaleLine";
        private const string __label_style = "LabelStyle";
        private const string __value_style = "ValueStyle";
        private const string __number_foramt = "NumberFormat";
        /// <summary>
        /// The default axis line is mostly opaque black (alpha 192 of 255, width 0.5) and the scale
        /// line is fainter and thinner (alpha 64, width 0.3); the internal constructor also makes
        /// the scale line dashed.
        /// </summary>
        private Pen _pen_axi = new Pen(Color.FromArgb(192, Color.Black), 0.5F);
        private Pen _pen_scale = new Pen(Color.FromArgb(64, Color.Black), 0.3F);
        private FigureAxialFormatOptions _options;
        private Int32 _label_offset;
        private readonly TextDrawingStyle _label_style;
        private readonly TextDrawingStyle _value_style;
        private NumberFormat _number_foramt;

        public void Dispose()
        {
            _pen_axi.Dispose();
            _pen_scale.Dispose();
            _label_style.Dispose();
            _value_style.Dispose();
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(__options, _options);
            info.AddValue(__label_offset, _label_offset);
            // Pens are not written directly but wrapped in PenData, and the deserializing
            // constructor turns them back into Pen objects with ToPen.
            info.AddValue(__pen_axi, new PenData(_pen_axi));
            info.AddValue(__pen_scale, new PenData(_pen_scale));
            info.AddValue(__label_style, _label_style);
            info.AddValue(__value_style, _value_style);
            info.AddValue(__number_foramt, _number_foramt);
        }
        /// <summary>
        /// The formatter calls this to rebuild the object, so each name read here must match a name
        /// written in GetObjectData.
        /// </summary>
        private FigureAxialFormat(SerializationInfo info, StreamingContext context)
        {
            SerializableFunction.Get(info, __options, out _options);
            SerializableFunction.Get(info, __label_offset, out _label_offset);
            _pen_axi = SerializableFunction.Get<PenData>(info, __pen_axi).ToPen();
            _pen_scale = SerializableFunction.Get<PenData>(info, __pen_scale).ToPen();
            SerializableFunction.Get(info, __label_style, out _label_style);
            SerializableFunction.Get(info, __value_style, out _value_style);
            SerializableFunction.Get(info, __number_foramt, out _number_foramt);

            _pen_axi.NotNull();
            _pen_scale.NotNull();
            _label_style.NotNull();
            _value_style.NotNull();
        }

        /// <summary>
        /// Both text styles take the given graphics unit, while the options and label offset keep
        /// their default values.
        /// </summary>
        internal FigureAxialFormat(GraphicsUnit unit, NumberFormat format)
        {
            _label_style = new TextDrawingStyle(unit);
            _value_style = new TextDrawingStyle(unit);
            _number_foramt = format;
            // This changes the default scale pen created by the field initializer, so every axis
            // made here starts with a dashed scale line.
            ScaleLine.DashStyle = DashStyle.Dash;
        }

        public FigureAxialFormatOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        public Int32 LabelOffset
        {
            get { return _label_offset; }
        }

        public Pen Line
        {
            get { return _pen_axi; }
            // Assigning null is ignored and the current pen is kept, so the field never becomes
            // null through this setter.
            set { _pen_axi = value ?? _pen_axi; }
        }

        public Pen ScaleLine
        {
            get { return _pen_scale; }
            set { _pen_scale = value ?? _pen_scale; }
        }

        public TextDrawingStyle LabelStyle
        {
            get { return _label_style; }
        }

        public TextDrawingStyle ValueStyle
        {
            get { return _value_style; }
        }

        public NumberFormat NumberFormat
        {
            get { return _number_foramt; }
            set { _number_foramt = value; }
        }

        /// <summary>
        /// Takes the first non-null of three candidates: a formatter built from _number_foramt
        /// through TypeInference.Cash and IfNotNull, then the caller's default, then formatting
        /// with OperationInfo&lt;double&gt;.Info.OutputFormat. The first lambda reads the field
        /// each time it runs, so a later change to NumberFormat also changes what an
        /// already-returned function produces.
        /// </summary>
        public Func<double, String> ToStringMethod(Func<double, String> @default)
        {
            return (TypeInference.Cash(_number_foramt).IfNotNull(f => (Func<Double, String>)(d => OperationInfoConverter.ToString(d, _number_foramt)))
                ?? @default
                ?? (value => OperationInfoConverter.ToString(value, OperationInfo<double>.Info.OutputFormat)));
        }

        /// <summary>
        /// The text form shows only the options value, and appending the empty string turns it into
        /// a string.
        /// </summary>
        public override string ToString()
        {
            return this.Options + string.Empty;
        }
    }
}
