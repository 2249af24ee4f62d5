/*
 * Handles text debug commands on entities that carry both station module and debug recipe data,
 * and can apply a queued command to the entity's contained atmosphere. Execute splits the command
 * on spaces, checks the first two tokens against the StringAtmo and StringAdd fields, picks a gas
 * from the third token, and parses the fourth with its own float parser. The comparison fields
 * must be filled in by whoever schedules the job. The command is cleared after any non-empty
 * attempt, so each command is applied at most once.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData), typeof(DebugRecipeData))]
    public partial struct DebugSystemJob : IJobEntity
    {
        /// <summary>
        /// Tokens are compared byte for byte against these fields, so their exact text sets the
        /// command grammar.
        /// </summary>
        public FixedString128Bytes StringAtmo;
        public FixedString128Bytes StringAdd;

        public FixedString128Bytes StringCO2;
        public FixedString128Bytes StringO2;
        public FixedString128Bytes StringN2;
        
        private void Execute(ref DebugCommandData debugCommandData, ref ContainedAtmosphereData containedAtmosphereData)
        {
            // An empty command means nothing is queued, so the entity is left unchanged.
            if (debugCommandData.Value.Length <= 0)
            {
                return;
            }
            
            Debug.Log($"DEBUG COMMAND: {debugCommandData.Value}");
            
            // 32 is the ASCII space byte, and the Temp list is disposed further down.
            NativeList<FixedString128Bytes> commandAndParams = Split(debugCommandData.Value, 32, Allocator.Temp);
            
            // At least four tokens are needed, and any tokens after the fourth are ignored.
            if (commandAndParams.Length >= 4 && commandAndParams[0].Equals(StringAtmo))
            {
                if (commandAndParams[1].Equals(StringAdd))
                {
                    // Only the field for the matched gas is set, so the addition below changes
                    // just that gas, and an unknown gas name adds the value as freshly
                    // constructed.
                    AtmosphereData atmosphereData = new AtmosphereData();
                    float val = ToFloat(commandAndParams[3]);
                    if (commandAndParams[2].Equals(StringCO2))
                    {
                        atmosphereData.CO2 = val;
                    }
                    else if (commandAndParams[2].Equals(StringO2))
                    {
                        atmosphereData.O2 = val;
                    }
                    else if (commandAndParams[2].Equals(StringN2))
                    {
                        atmosphereData.N2 = val;
                    }
                    // Adds the new amounts to the current value with the atmosphere type's +
                    // operator and writes back a new component.
                    containedAtmosphereData = new ContainedAtmosphereData() {Value = containedAtmosphereData.Value + atmosphereData};
                }
            }
            
            commandAndParams.Dispose();
            // The command is cleared whether or not it matched, so a bad command is not retried
            // every update.
            debugCommandData.Value.Clear();
        }
        
        private static bool EqualsAt(FixedString128Bytes s, FixedString128Bytes substring, int index)
        {
            // The range check keeps the loop from reading past the end of s.
            if (index < 0 || index + substring.Length > s.Length)
            {
                return false;
            }

            for (int i = 0; i < substring.Length; i++)
            {
                if (substring[i] != s[index + i])
                {
                    return false;
                }
            }

            return true;
        }

        private static bool EqualsAt(FixedString128Bytes s, byte substring, int index)
        {
            return s[index] == substring;
        }

        private static bool CommandAt(FixedString128Bytes s, FixedString128Bytes command, int index)
        {
            // True only when the command text sits at the given index and is followed directly by
            // a space.
            return EqualsAt(s, command, index) && EqualsAt(s, 32, index + command.Length);
        }
        
        private static bool IsDigitAt(FixedString128Bytes s, int index)
        {
            // 48 to 57 are the ASCII codes for '0' to '9'.
            return s[index] >= 48 && s[index] <= 57;
        }

        private static int GetDigitAt(FixedString128Bytes s, int index)
        {
            // For example, '7' is byte 55, and 55 - 48 gives 7.
            return s[index] - 48;
        }

        private static bool IsSignAt(FixedString128Bytes s, int index)
        {
            return s[index] == 45 || s[index] == 43; // 45 = '-', 43 = '+'
        }
        
        private static int GetSignAt(FixedString128Bytes s, int index)
        {
            switch (s[index])
            {
                case 43: // '+'
                    return 1;
                case 45: // '-'
                    return -1;
            }

            return 0;
        }
        
        private static bool IsPeriodAt(FixedString128Bytes s, int index)
        {
            return s[index] == 46; // 46 = '.'
        }

        /// <summary>
        /// For example, "a b" gives ["a", "b"], two adjacent spaces give an empty token between
        /// them, and a trailing space gives an empty last token, because the final segment is
        /// always added.
        /// </summary>
        private static NativeList<FixedString128Bytes> Split(FixedString128Bytes s, byte delimiter, Allocator allocator)
        {
            var substrings = new NativeList<FixedString128Bytes>(allocator);
            int start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == delimiter)
                {
                    var substring = Substring(s, start, i - start);
                    substrings.Add(substring);
                    start = i + 1;
                }
            }
            int substringLength = s.Length - start;
            if (substringLength >= 0)
            {
                var substring = Substring(s, start, substringLength);
                substrings.Add(substring);
            }
            return substrings;
        }

        private static FixedString128Bytes Substring(FixedString128Bytes s, int startIndex, int length)
        {
            var substring = new FixedString128Bytes();

            // This occurs for the empty segment after a trailing delimiter.
            if (startIndex >= s.Length)
            {
                return substring;
            }

            for (int i = startIndex; i < startIndex + length; i++)
            {
                byte c = s[i];
                substring.Add(c);
            }

            return substring;
        }

        /// <summary>
        /// For example, with "-12.5" the sign becomes -1 and parsing starts at index 1, so '1'
        /// gives 1, '2' gives 12, '.' switches to fraction mode, and '5' adds 0.5, returning -12.5.
        /// </summary>
        private static float ToFloat(FixedString128Bytes s)
        {
            float result = 0;
            float sign = 1;
            int index = 0;
            // Determine the sign
            if (s.Length > 0 && s[0] == 45) // '-'
            {
                index = 1;
                sign = -1;
            }
            else if (s.Length > 0 && s[0] == 43) // '+'
            {
                index = 1;
            }

            bool encounteredPeriod = false;
            // This is the weight of the next digit after the period: 0.1, then 0.01, and so on.
            float dividend = 0.1f;
            for (int i = index; i < s.Length; i++)
            {
                if (IsPeriodAt(s, i))
                {
                    encounteredPeriod = true;
                    continue;
                }

                if (!IsDigitAt(s, i))
                {
                    // Parsing stops at the first byte that is neither a digit nor a period, so
                    // "3kg" gives 3.
                    break;
                }

                if (!encounteredPeriod)
                {
                    result *= 10;
                    result += GetDigitAt(s, i);
                }
                else
                {
                    result += GetDigitAt(s, i) * dividend;
                    dividend *= 0.1f;
                }
            }

            return sign * result;
        }
    }
}
