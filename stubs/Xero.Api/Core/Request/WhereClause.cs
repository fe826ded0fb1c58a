// Stand-in for the Xero .NET SDK and the Xero API: Xero's where clauses, evaluated with System.Linq.Dynamic.Core over the records.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.Exceptions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Xero.Api.Infrastructure.Exceptions;

namespace Xero.Api.Core.Request
{
    /// <summary>
    /// The Xero .NET SDK has no WhereClause class: it sends the where clause to the Xero API, which
    /// filters the records on its servers, whereas this stub filters records in memory with
    /// System.Linq.Dynamic.Core.
    /// </summary>
    public static class WhereClause
    {
        public static List<T> Filter<T>(IEnumerable<T> records, string where_clause)
        {
            if (string.IsNullOrWhiteSpace(where_clause))
            {
                return records.ToList();
            }

            var rewritten = Rewrite(typeof(T), where_clause);
            try
            {
                return records.AsQueryable().Where(rewritten).ToList();
            }
            catch (ParseException ex)
            {
                throw new BadRequestException("The where clause '" + where_clause + "' could not be parsed: " + ex.Message);
            }
            catch (NullReferenceException)
            {
                throw new BadRequestException("The where clause '" + where_clause + "' reads a member of a field that is null on some records: test the field with != NULL first.");
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is FormatException)
            {
                throw new BadRequestException("The where clause '" + where_clause + "' could not be evaluated: " + ex.Message);
            }
        }

        // Replaces every member path in the clause, member by member, from Xero's field names ([DataMember] names) to the
        // property names; string literals, unknown identifiers (methods, Guid, NULL, and, or) and members of a method's result stay as they are.
        public static string Rewrite(Type record_type, string where_clause)
        {
            var rewritten = new StringBuilder();
            Type path_type = null;
            var position = 0;
            while (position < where_clause.Length)
            {
                var character = where_clause[position];
                if (character == '"' || character == '\'')
                {
                    var end = position + 1;
                    while (end < where_clause.Length)
                    {
                        if (where_clause[end] == '\\')
                        {
                            end += 2;
                        }
                        else if (where_clause[end] == character && end + 1 < where_clause.Length && where_clause[end + 1] == character)
                        {
                            end += 2;
                        }
                        else if (where_clause[end] == character)
                        {
                            break;
                        }
                        else
                        {
                            end++;
                        }
                    }

                    end = Math.Min(end + 1, where_clause.Length);
                    rewritten.Append(where_clause, position, end - position);
                    position = end;
                    path_type = null;
                }
                else if (char.IsLetter(character) || character == '_' || character == '@')
                {
                    var end = position + 1;
                    while (end < where_clause.Length && (char.IsLetterOrDigit(where_clause[end]) || where_clause[end] == '_'))
                    {
                        end++;
                    }

                    var identifier = where_clause.Substring(position, end - position);
                    var member_of = PreviousSignificant(where_clause, position) == '.' ? path_type : record_type;
                    var next = NextSignificant(where_clause, end);
                    var property = member_of == null || next == '(' ? null : FindProperty(member_of, identifier);
                    if (property != null)
                    {
                        rewritten.Append(property.Name);
                        path_type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    }
                    else
                    {
                        rewritten.Append(identifier);
                        path_type = member_of == record_type && string.Equals(identifier, "it", StringComparison.OrdinalIgnoreCase) ? record_type : null;
                    }

                    position = end;
                }
                else if (char.IsDigit(character))
                {
                    var end = position + 1;
                    while (end < where_clause.Length && (char.IsLetterOrDigit(where_clause[end]) || where_clause[end] == '.'))
                    {
                        end++;
                    }

                    rewritten.Append(where_clause, position, end - position);
                    position = end;
                    path_type = null;
                }
                else
                {
                    rewritten.Append(character);
                    if (character != '.' && !char.IsWhiteSpace(character))
                    {
                        path_type = null;
                    }

                    position++;
                }
            }

            return rewritten.ToString();
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return properties.FirstOrDefault(property => string.Equals(property.GetCustomAttribute<DataMemberAttribute>()?.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? properties.FirstOrDefault(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static char PreviousSignificant(string text, int position)
        {
            for (var index = position - 1; index >= 0; index--)
            {
                if (!char.IsWhiteSpace(text[index]))
                {
                    return text[index];
                }
            }

            return '\0';
        }

        private static char NextSignificant(string text, int position)
        {
            for (var index = position; index < text.Length; index++)
            {
                if (!char.IsWhiteSpace(text[index]))
                {
                    return text[index];
                }
            }

            return '\0';
        }
    }
}
