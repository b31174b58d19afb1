/*
 * Exception whose parameterless constructor takes its message from MultiLang entry 65 with an
 * inline default text; the other constructors pass their arguments straight to Exception.
 */
using System;

namespace BelraVel.Util.Exceptions
{
    public class NotInitializedException : Exception
    {
        public NotInitializedException()
            : base(MultiLang.ml.ml_string(65,"Nesne initialize edilmemiş.")) {

        }

        public NotInitializedException(string message)
            : base(message) { 
        }

        public NotInitializedException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
