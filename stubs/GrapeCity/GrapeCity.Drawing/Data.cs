// Stand-in for GrapeCity.Drawing.Data (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class Data : global::System.IO.Stream
    {
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => default!;
        public override long Seek(long offset, global::System.IO.SeekOrigin origin) => default!;
        public override void SetLength(long value) { }
        public override void Write(byte[] buffer, int offset, int count) { }
        public override bool CanRead { get => default!; }
        public override bool CanSeek { get => default!; }
        public override bool CanWrite { get => default!; }
        public override long Length { get => default!; }
        public override long Position { get => default!; set { } }
    }
}
