/*
 * Holds one compiled achievement condition set: positions into an event's data array, each with an
 * expected value, a comparison mode and an invert flag. CheckEvent tests the positions in turn and
 * returns false at the first one whose result disagrees with its flag, so every normal condition
 * must match and every inverted one must not. String values are also pre-split on commas for the
 * array modes.
 */
using System;
using System.Linq;
using SydaVio.Extensions;

namespace SydaVio.Achievements
{
    public class Rule
    {
        /// <summary>
        /// Positions into the data array passed to CheckEvent, taken from the scheme's event order.
        /// </summary>
        private int[] m_Indexes;
        private object[] m_Values;
        /// <summary>
        /// Comma-split form of each string value, parallel to m_Values, with null entries for
        /// non-string values; for example "a,b,,c" becomes {a, b, c}.
        /// </summary>
        private object[] m_ValuesArray;
        /// <summary>
        /// When true, a condition passes only if its comparison does not match.
        /// </summary>
        private bool[] m_InvertFlags;
        //onlyanyofthis - exist at least 1 item from specified and no others
        private string[] m_ComparsionTypes;

        public string name;

        /// <summary>
        /// The four arrays are parallel and indexed together, so they must all have the same
        /// length; Scheme.CompileRule builds them that way.
        /// </summary>
        public Rule(int[] indexes, object[] values, bool[] invertFlags, string[] comparsionTypes, string name)
        {
            m_Indexes = indexes;
            m_Values = values;
            m_InvertFlags = invertFlags;
            m_ComparsionTypes = comparsionTypes;

            m_ValuesArray = new object[m_Values.Length];
            for (int i = 0; i < m_Values.Length; i++)
            {
                if (m_Values[i] is string)
                {
                    m_ValuesArray[i] = ((string)m_Values[i]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            this.name = name;
        }

        public bool CheckEvent(object[] data)
        {
            for (int i = 0; i < m_Indexes.Length; i++)
            {
                bool matched = true;
                var value = data[m_Indexes[i]];
                // Array data by mode: onlyanyofthis needs every data item in the list; onlyarray
                // needs equal length and every listed item present; otherwise the value must be
                // present, and with "only" the data must hold exactly one item. For example,
                // "sword" with only matches {"sword"} but not {"sword","axe"}.
                if (value is string[])
                {
                    if (m_ComparsionTypes[i] == "onlyanyofthis")
                    {
                        for (int j = 0; j < ((string[])value).Length; j++)
                        {
                            if (Array.IndexOf((string[])m_ValuesArray[i], ((string[])value)[j]) < 0)
                            {
                                matched = false;
                                break;
                            }
                        }
                    }
                    else
                        if (m_ComparsionTypes[i] == "onlyarray")
                        {
                            var expected = (string[])m_ValuesArray[i];
                            if (expected.Length == ((string[])value).Length)
                            {
                                for (int j = 0; j < expected.Length; j++)
                                {
                                    if (Array.IndexOf((string[])value, expected[j]) < 0)
                                    {
                                        matched = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                matched = false;
                            }                            
                        }
                        else
                        {
                            if (Array.IndexOf<string>((string[])value, (string)m_Values[i]) < 0)
                            {
                                matched = false;
                            }

                            if (matched && m_ComparsionTypes[i] == "only")
                            {
                                matched = ((string[])value).Length == 1;
                            }
                        }
                }
                else
                {
                    if (value is string)
                    {
                        // Scalar strings compare case-insensitively, so "Wolf" equals "wolf",
                        // while the Array.IndexOf lookups above are case-sensitive.
                        if (!string.Equals((string)value, (string)m_Values[i], StringComparison.OrdinalIgnoreCase))
                        {
                            matched = false;
                        }
                    } else
                        if (value is int && m_ComparsionTypes[i] == "gte")
                        {
                            // Reached only for int data in gte mode: passes when the data is at
                            // least the rule value, so 7 gte 5 matches.
                            if (!((int)value >= (int)m_Values[i]))
                            {
                                matched = false;
                            }
                        } else
                            if (value is int && m_ComparsionTypes[i] == "lte")
                            {
                                if (!((int)value <= (int)m_Values[i]))
                                {
                                    matched = false;
                                }
                            } else
                                if (!object.Equals(value, m_Values[i]))
                                {
                                    // Fallback for other types such as bool, and for ints without
                                    // gte or lte: boxed equality, so int 5 equals int 5 but not
                                    // long 5.
                                    matched = false;
                                }
                }

                // An inverted condition fails the rule when it matched, and a normal one fails it
                // when it did not; for example, invert with data equal to the value returns false.
                if (m_InvertFlags[i] & matched)
                {
                    return false;
                }

                if (!m_InvertFlags[i] && !matched)
                {
                    return false;
                }
            }

            // Every condition passed; a rule with no conditions matches every event of its scheme.
            return true;
        }
        
    }
}
