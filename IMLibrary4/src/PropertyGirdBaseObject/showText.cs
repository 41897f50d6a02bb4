/*
 * Defines a property attribute that carries one string, which ToString returns unchanged, so code
 * reading the attribute gets the text by calling ToString on it.
 */
namespace PropertyGirdBaseObject
{
    using System;
    using System.Runtime.CompilerServices;

    [AttributeUsage(AttributeTargets.Property)]
    public class showText : Attribute
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public showText(string str)
        {
            this.text = str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return this.text;
        }

        private string text;
    }
}
