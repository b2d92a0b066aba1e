// Stand-in for the maker's shared library: ready-made delegates.
using System;
using Core.Shared.Interfaces.Progress;

namespace Core.Shared.Utilities.Lambdas
{
    public static class ActionPresets
    {
        public static Action<ProgressDetails> NoProgress { get; } = _ => { };
    }

    public static class FunctionPresets
    {
        public static Func<bool> NoStop { get; } = () => false;
    }
}
