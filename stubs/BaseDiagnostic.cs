// Stand-in for the host's SDK: the result helpers that every diagnostic shares.
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.DiagnosticResults;

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// Result keys and their evaluation.
    /// </summary>
    public static class BaseDiagnostic
    {
        /// <summary>
        /// Marks the method that the host calls to run a diagnostic.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        public class DiagnosticMethodAttribute : Attribute
        {
        }

        /// <summary>
        /// The result key of a result type.
        /// </summary>
        public static string GetMappedResultKey(ResultType resultType)
        {
            return "idiag.result." + resultType.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// "Passed" and true when every key is the passed key, else the name of the worst
        /// result and false.
        /// </summary>
        public static (string, bool) EvaluateOverallResult(List<string> resultKeys)
        {
            var worst = resultKeys
                .Select(key => Enum.GetValues<ResultType>().First(type => GetMappedResultKey(type) == key))
                .DefaultIfEmpty(ResultType.Passed)
                .Max();
            return (worst.ToString(), worst == ResultType.Passed);
        }
    }
}
