using System;

namespace LanmeVio
{
    /// <summary>
    /// A scanner error; the message starts with its code, such as "D100 ".
    /// </summary>
    public class PelderioException : Exception
    {
        public PelderioException(string code, string message)
            : base(code + message)
        {
        }
    }
}
