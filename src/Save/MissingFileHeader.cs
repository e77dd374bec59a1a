/*
 * Exception that the save loaders throw when a file does not start with the expected header
 * string, with the four standard Exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Save {
    public class MissingFileHeader : Exception {
        public MissingFileHeader() {
        }

        public MissingFileHeader(string message) : base(message) {
        }

        public MissingFileHeader(string message, Exception innerException) : base(message, innerException) {
        }

        public MissingFileHeader(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
