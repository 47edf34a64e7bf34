// Stand-in for the maker's framework: builds the interpolated messages of the component tracer.
using System.Runtime.CompilerServices;

namespace NorveVia.UI.Framework.Log.InterpolatedStringHandlers
{
    [InterpolatedStringHandler]
    public ref struct TraceMessageHandler
    {
        private DefaultInterpolatedStringHandler _inner;

        public TraceMessageHandler(int literalLength, int formattedCount)
        {
            _inner = new DefaultInterpolatedStringHandler(literalLength, formattedCount);
        }

        public void AppendLiteral(string value) => _inner.AppendLiteral(value);

        public void AppendFormatted<T>(T value) => _inner.AppendFormatted(value);

        public void AppendFormatted<T>(T value, string format) => _inner.AppendFormatted(value, format);

        public string ToStringAndClear() => _inner.ToStringAndClear();
    }
}
