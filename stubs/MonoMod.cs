// Stand-in for MonoMod.RuntimeDetour, which can't be had here. Hooks on a method form a chain, the last applied
// outermost; the NuGet package Lib.Harmony does the detour, with a prefix that runs the chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour");
        private static readonly Dictionary<MethodBase, List<Delegate>> chains = new Dictionary<MethodBase, List<Delegate>>();

        /// <summary>
        /// Set just before the chain's end calls the method again, so that the prefix lets that one call through.
        /// </summary>
        [ThreadStatic]
        private static MethodBase passingMethod;

        private readonly MethodBase method;
        private readonly Delegate hook;

        /// <summary>
        /// The hook takes orig (the next hook, or the method's own body), then self, then the method's arguments.
        /// </summary>
        public Hook(MethodBase from, Delegate to)
        {
            method = from;
            hook = to;
        }

        public void Apply()
        {
            if (!chains.TryGetValue(method, out var chain))
            {
                chain = chains[method] = new List<Delegate>();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            chain.Add(hook);
        }

        internal static void Remove(MethodBase method, Delegate hook)
        {
            if (chains.TryGetValue(method, out var chain))
            {
                chain.Remove(hook);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            var chain = chains[__originalMethod];
            if (passingMethod == __originalMethod || chain.Count == 0)
            {
                passingMethod = null;
                return true;
            }
            Run(__originalMethod, chain.ToArray(), chain.Count - 1, new[] { __instance }.Concat(__args).ToArray());
            return false;
        }

        private static void Run(MethodBase method, Delegate[] chain, int index, object[] selfAndArguments)
        {
            try
            {
                if (index < 0)
                {
                    passingMethod = method;
                    method.Invoke(selfAndArguments[0], selfAndArguments.Skip(1).ToArray());
                    return;
                }
                var hook = chain[index];
                var orig = MakeOrig(hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType, next => Run(method, chain, index - 1, next));
                hook.DynamicInvoke(new object[] { orig }.Concat(selfAndArguments).ToArray());
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// Builds a delegate of orig's type that hands its arguments on to the rest of the chain.
        /// </summary>
        private static Delegate MakeOrig(Type delegateType, Action<object[]> next)
        {
            var parameters = delegateType.GetMethod("Invoke").GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
            var arguments = Expression.NewArrayInit(typeof(object), parameters.Select(parameter => Expression.Convert(parameter, typeof(object))));
            return Expression.Lambda(delegateType, Expression.Invoke(Expression.Constant(next), arguments), parameters).Compile();
        }
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            new Hook(method, hookDelegate).Apply();
        }

        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            Hook.Remove(method, hookDelegate);
        }
    }
}
