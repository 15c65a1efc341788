/*
 * Holds what one library request produced: its link outputs, whether it came from the cache, and
 * the compile, link and total durations. It can render these as an aligned text report. The
 * constructor only stores its arguments. GetFormattedTimings finds the per-step compiler timings
 * by reflecting over the public instance fields of NativeCompilerTimings, so a new TimeSpan field
 * there adds a report line with no change here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Aot;

namespace Burst.Bcl
{
    /// <summary>
    /// The files of one library, from a link or from the cache, with the time each step took.
    /// </summary>
    public class BclLibraryResult
    {
        private readonly NativeCompilerTimings _timings;

        public BclLibraryResult(BclApp.LibraryCompilationRequest libraryCompilationRequest, List<AotLinkOutput> outputs, TimeSpan compileDuration, TimeSpan linkDuration, TimeSpan totalDuration, bool fromCache, NativeCompilerTimings timings = default)
        {
            LibraryCompilationRequest = libraryCompilationRequest;
            Outputs = outputs;
            CompileDuration = compileDuration;
            LinkDuration = linkDuration;
            TotalDuration = totalDuration;
            FromCache = fromCache;
            _timings = timings;
        }

        public BclApp.LibraryCompilationRequest LibraryCompilationRequest { get; }

        public List<AotLinkOutput> Outputs { get; }

        public TimeSpan CompileDuration { get; }

        public TimeSpan LinkDuration { get; }

        public TimeSpan TotalDuration { get; }

        public bool FromCache { get; }

        /// <summary>
        /// One line for each step that took time; null for a library from the cache, which was not compiled.
        /// </summary>
        public string GetFormattedTimings()
        {
            if (FromCache)
            {
                return null;
            }

            var builder = new StringBuilder();
            // Labels are left-aligned in 20 columns and milliseconds right-aligned in 7 with no
            // decimals, so a compile of 12.6 ms prints "Compile:" padded to 20, then "     13ms".
            builder.AppendLine($"{"Compile:",-20}{CompileDuration.TotalMilliseconds,7:0}ms");
            foreach (var field in typeof(NativeCompilerTimings).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // The cast requires every public instance field of NativeCompilerTimings to be a
                // TimeSpan; a field of any other type makes this throw InvalidCastException.
                var time = (TimeSpan)field.GetValue(_timings);
                // Zero-length steps are left out, so only steps that took time appear; sub-steps
                // get a two-space indent and an 18-column label so their numbers line up with the
                // outer lines.
                if (time > TimeSpan.Zero)
                {
                    builder.AppendLine($"  {field.Name + ":",-18}{time.TotalMilliseconds,7:0}ms");
                }
            }
            builder.AppendLine($"{"Link:",-20}{LinkDuration.TotalMilliseconds,7:0}ms");
            // Append rather than AppendLine, so the report has no trailing newline.
            builder.Append($"{"Total:",-20}{TotalDuration.TotalMilliseconds,7:0}ms");
            return builder.ToString();
        }
    }
}
