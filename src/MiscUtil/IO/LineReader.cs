namespace MiscUtil.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Provides a text-file-line-reading IEnumerable&lt;string&gt; for any data source that can
    /// provide a TextReader. This class supports multiple iterations by itself.
    /// </summary>
    public sealed class LineReader : IEnumerable<string>
    {
        /// <summary>
        /// This is called once per enumeration, so each foreach opens a fresh reader. That is what
        /// allows repeated iteration; file constructors only open the file at that point.
        /// </summary>
        private readonly Func<TextReader> dataSource;

        /// <summary>
        /// Returns an enumerator that iterates through the collection, returning
        /// one line at a time.
        /// </summary>
        /// <returns>An enumerator for the lines within the file.</returns>
        public IEnumerator<string> GetEnumerator()
        {
            // Use using statement and iterator block to make cleanup
            // as quick as possible.
            using (TextReader reader = this.dataSource())
            {
                string line;
                // ReadLine strips line terminators and returns null only at the end. Empty lines
                // still come through as "".
                while ((line = reader.ReadLine()) != null)
                {
                    // The reader stays open between yields. It is disposed when the enumerator is
                    // disposed (end of foreach or break), or never if it is enumerated by hand
                    // without Dispose.
                    yield return line;
                }
            }
        }

        // Constructors

        /// <summary>
        /// Creates a LineReader which will read from the specified source,
        /// using UTF-8 to decode any files.
        /// </summary>
        /// <param name="streamSource">Delegate to return a stream to read from.
        /// Must not be null.</param>
        public LineReader(Func<Stream> streamSource)
            : this(streamSource, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Creates a LineReader which will read from the specified source,
        /// using the specified encoding to decode.
        /// </summary>
        /// <param name="streamSource">Delegate to return a stream to read from.
        /// Must not be null.</param>
        /// <param name="encoding">Encoding to use to decode the stream into
        /// text. Must not be null.</param>
        public LineReader(Func<Stream> streamSource, Encoding encoding)
            : this(() => new StreamReader(streamSource(), encoding))
        {
        }

        /// <summary>
        /// Creates a LineReader which will read from the specified file,
        /// using UTF-8 to decode.
        /// </summary>
        /// <param name="filename">The data file to open.</param>
        public LineReader(string filename)
            : this(filename, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Creates a LineReader which will read from the specified file,
        /// using the specified encoding to decode.
        /// </summary>
        /// <param name="filename">The data file to open.</param>
        /// <param name="encoding">Encoding to use to decode the file into
        /// text. Must not be null.</param>
        public LineReader(string filename, Encoding encoding)
            : this(() => new StreamReader(filename, encoding))
        {
        }

        /// <summary>
        /// Creates a LineReader which will return a TextReader from the given source
        /// each time a top-level enumerator is fetched.
        /// </summary>
        /// <param name="dataSource">Delegate to return a TextReader when required.
        /// Must not be null.</param>
        public LineReader(Func<TextReader> dataSource)
        {
            // There is no null check here. A null source fails only when enumeration starts.
            this.dataSource = dataSource;
        }

        /// <summary>
        /// The non-generic enumerator shares the generic one, so it also opens its own reader.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
