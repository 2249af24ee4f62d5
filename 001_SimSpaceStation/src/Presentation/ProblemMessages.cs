/*
 * Builds the text that lists a module's problems by appending one fixed sentence, chosen from a
 * problem kind and severity, to a builder the caller passes in. Every sentence goes through one
 * private helper, which puts it on its own tab-indented line, so several calls on one builder
 * collect a list. A null builder receives nothing. Combinations that have no sentence append
 * nothing, except atmosphere problem types outside the listed ones, which throw.
 */
using System;
using System.Text;
using Dorredor.SimSpaceStation.Common;
using RecipeProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Presentation {

    public static class ProblemMessages {

        /// <summary>
        /// Each message is prefixed with a newline and a tab, so it starts its own indented line
        /// after whatever the caller has already written. The ?. operator turns a null builder into
        /// a no-op.
        /// </summary>
        private static void AppendMessage(StringBuilder stringBuilder, string message) {
            stringBuilder?.Append("\n\t" + message);
        }

        public static void AppendNotEnabledMessage(StringBuilder stringBuilder) {
            AppendMessage(stringBuilder, "Module is not enabled!");
        }

        public static void AppendSealedMessage(StringBuilder stringBuilder) {
            AppendMessage(stringBuilder, "Module is sealed.");
        }

        /// <summary>
        /// Only Warning and Danger produce text; any other severity value appends nothing.
        /// </summary>
        public static void AppendTemperatureMessage(StringBuilder stringBuilder, ProblemSeverities severity) {
            switch (severity) {
                case ProblemSeverities.Warning:
                    AppendMessage(stringBuilder, "Module is getting warm! Modules are less efficient when hot.");
                    break;
                case ProblemSeverities.Danger:
                    AppendMessage(stringBuilder, "Module is overheating! Modules are less efficient when hot.");
                    break;
            }
        }

        /// <summary>
        /// An unlisted problem type throws ArgumentOutOfRangeException here, even when the builder
        /// is null. An unlisted severity for a listed type appends nothing.
        /// </summary>
        public static void AppendAtmosphereMessage(StringBuilder stringBuilder, ProblemTypes problemType, ProblemSeverities severity) {
            switch (problemType) {
                case ProblemTypes.AtmospherePressureHigh:
                    switch (severity) {
                        case ProblemSeverities.Warning:
                            AppendMessage(stringBuilder, "Module atmospheric pressure is uncomfortable! (too high)");
                            break;
                        case ProblemSeverities.Danger:
                            AppendMessage(stringBuilder, "Module atmospheric pressure is deadly! (too high)");
                            break;
                    }
                    break;
                case ProblemTypes.AtmospherePressureLow:
                    switch (severity) {
                        case ProblemSeverities.Warning:
                            AppendMessage(stringBuilder, "Module atmospheric pressure is uncomfortable! (too low)");
                            break;
                        case ProblemSeverities.Danger:
                            AppendMessage(stringBuilder, "Module atmospheric pressure is deadly! (too low)");
                            break;
                    }
                    break;
                // The oxygen and nitrogen problems have text only at Danger, so a Warning for them
                // appends nothing.
                case ProblemTypes.AtmosphereOxygenHigh:
                    switch (severity) {
                        case ProblemSeverities.Danger:
                            AppendMessage(stringBuilder, "Module oxygen content is deadly! (too high - oxygen toxicity)");
                            break;
                    }
                    break;
                case ProblemTypes.AtmosphereOxygenLow:
                    switch (severity) {
                        case ProblemSeverities.Danger:
                            AppendMessage(stringBuilder, "Module oxygen content is deadly! (too low - hypoxia)");
                            break;
                    }
                    break;
                case ProblemTypes.AtmosphereNitrogenHigh:
                    switch (severity) {
                        case ProblemSeverities.Danger:
                            AppendMessage(stringBuilder, "Module nitrogen content is deadly! (too high - nitrogen narcosis)");
                            break;
                    }
                    break;
                // Carbon dioxide is the only gas problem with both a Warning and a Danger
                // sentence.
                case ProblemTypes.AtmosphereCarbonDioxideHigh:
                    switch (severity) {
                        case ProblemSeverities.Warning:
                            AppendMessage(stringBuilder, "Module carbon dioxide content is uncomfortable! (too high - hypercapnia)");
                            break;
                        case ProblemSeverities.Danger:
                            AppendMessage(stringBuilder, "Module carbon dioxide content is deadly! (too high - hypercapnia)");
                            break;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(problemType), problemType, null);
            }
        }

        /// <summary>
        /// Interpolation writes the resource in parentheses through its string form. Unlisted
        /// recipe problem types append nothing instead of throwing.
        /// </summary>
        public static void AppendResourceBufferMessage(StringBuilder stringBuilder, RecipeProblemTypes problemType, Resource resource) {
            switch (problemType) {
                // The Low cases are worded as approaching a limit, and the NotEnough cases as
                // having reached it.
                case RecipeProblemTypes.LowResourcesInInputBuffer:
                    AppendMessage(stringBuilder, $"Module is low on input resources. ({resource})");
                    break;
                case RecipeProblemTypes.LowSpaceInOutputBuffer:
                    AppendMessage(stringBuilder, $"Module is low on space to store an output. ({resource})");
                    break;
                case RecipeProblemTypes.NotEnoughResourcesInInputBuffer:
                    AppendMessage(stringBuilder, $"Module is out of an input resource. ({resource})");
                    break;
                case RecipeProblemTypes.NotEnoughSpaceInOutputBuffer:
                    AppendMessage(stringBuilder, $"Module is out of space to store an output. ({resource})");
                    break;
                case RecipeProblemTypes.NotEnoughFundsToAutoRefillBuffer:
                    AppendMessage(stringBuilder, $"Not enough funds to create automatic refill order. ({resource})");
                    break;
            }
        }

    }

}
