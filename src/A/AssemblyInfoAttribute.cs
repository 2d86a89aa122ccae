/*
 * Defines an attribute whose constructor accepts a string but ignores it, so the attribute stores
 * nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {

        }
    }
}
