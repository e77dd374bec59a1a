/*
 * Exception that every versioned save section throws when it reads a version number it has no
 * loader for.
 */
using System;
using System.Runtime.Serialization;

namespace Save {
    public class NotSupportedVersion : Exception {
        public NotSupportedVersion() {
        }

        public NotSupportedVersion(string message) : base(message) {
        }

        public NotSupportedVersion(string message, Exception innerException) : base(message, innerException) {
        }

        public NotSupportedVersion(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
