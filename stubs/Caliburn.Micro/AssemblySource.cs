// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System.Collections.Generic;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }
}
