using System;
using System.Collections;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    #region Query API (generic queryin)

    /// <summary>
    /// Parameters of a query.
    /// </summary>
    [Serializable()]
    public class Query
    {
        /// <summary>
        /// List of repositories where the query will be carried out. null or 0 elements mean
        /// all your repositories.
        /// </summary>
        public ArrayList Repositories;

        /// <summary>
        /// Type of object, repositories, branches, changesets or labels for example.
        /// </summary>
        public EnumQueryObjectType ObjectType;

        /// <summary>
        /// Name of the object, or null if irrelevant.
        /// </summary>
        public string ObjectName;

        /// <summary>
        /// Conditions tree, given by the user. The query engine must transform them to a form suitable
        /// for querying the server database.
        /// </summary>
        public GenericCondition Conditions;

        /// <summary>
        /// Offset from where data will be shown
        /// </summary>
        public uint Offset;

        /// <summary>
        /// How many rows will be shown starting at offset
        /// </summary>
        public uint Limit;

        /// <summary>
        /// Type of the field where the results are to be ordered
        /// </summary>
        public EnumQueryAttributeType OrderByFieldType;

        /// <summary>
        /// Name of the field where the results are to be ordered
        /// </summary>
        public string OrderByFieldName;

        /// <summary>
        /// Asc or Desc
        /// </summary>
        public OrderType OrderByType;
    } //Query

    /// <summary>
    /// Query result with an extra value, next offset.
    /// </summary>
    public class QueryResultWithOffset
    {
        /// <summary>
        /// Result of the query
        /// </summary>
        public object Result;

        /// <summary>
        /// Offset of next dataset to be shown. Can be null if there are no more rows.
        /// </summary>
        public uint? NextOffset;

       /// <summary>
       /// Direction of the paged query that produced this result.
       /// </summary>
       public EnumQueryDirection EnumQueryDirection;

    }

    /// <summary>
    /// Any condition. Simple one, nested or complex.
    /// </summary>
    [Serializable()]
    public abstract class GenericCondition
    {
        /// <summary>
        /// Return the inner predicates of this condition
        /// </summary>
        /// <returns>An array of the inner predicates</returns>
        public abstract Predicate[] GetPredicates();

        /// <summary>
        /// Get the SQL string representing this condition.
        /// </summary>
        /// <param name="provider">A query provider. Mandatory in order to create the proper
        ///     SQL string.</param>
        /// <returns>The SQL string.</returns>
        public abstract string ToSqlString(IQueryProvider provider);

        /// <summary>
        /// Is this condition surrounded by pars?
        /// </summary>
        public bool IsParented = false;

        /// <summary>
        /// Is this condition negated?
        /// </summary>
        public bool IsNegated = false;

        /// <summary>
        /// Complete form for the condition string, including the possible pars and NOT.
        /// </summary>
        /// <returns>The complete condition string</returns>
        public string GetCompleteForm(string cond)
        {
            // An empty condition becomes " 1=1 ", which is always true, so the wrapping with
            // parentheses and NOT stays valid SQL.
            string res = cond;

            if (res == null || res == string.Empty)
            {
                res = " 1=1 ";
            }

            // Parentheses go on before NOT, e.g. "NOT (a=1)".
            if (IsParented)
                res = String.Format("({0})", res);
            if (IsNegated)
                res = String.Format("NOT {0}", res);

            return res;
        }
    }

    /// <summary>
    /// Simple (not nested or complex) unit.
    /// </summary>
    [Serializable()]
    public class Predicate : GenericCondition
    {
        /// <summary>
        /// Attribute.
        /// </summary>
        public string FieldName;

        /// <summary>
        /// Type of the attribute, Attr or Prop.
        /// </summary>
        public EnumQueryAttributeType FieldType;

        /// <summary>
        /// Operator (for example '=' or '>')
        /// </summary>
        public string Operator;

        /// <summary>
        /// First (or unique) value 
        /// </summary>
        public PredicateValue Object1;

        /// <summary>
        /// Second (optional) value
        /// </summary>
        public PredicateValue Object2;

        /// <summary>
        /// Predicate constructor.
        /// </summary>
        /// <param name="op">Operator</param>
        /// <param name="value1">First Object value</param>
        public Predicate(String op, Object value1)
            : this(op, value1, null)
        {
        }

        /// <summary>
        /// Predicate constructor (two value version, necessary for predicates with operators like 'between').
        /// </summary>
        /// <param name="op">Operator</param>
        /// <param name="value1">First Object value</param>
        /// <param name="value2">Second object value</param>
        public Predicate(String op, Object value1, Object value2)
        {
            // Object1 is always wrapped, even when value1 is null. Object2 is created only for a
            // non-null value2, which is how isBetween is decided.
            Operator = op;
            Object1 = new PredicateValue(value1);
            if (value2 != null)
                Object2 = new PredicateValue(value2);
        }

        /// <summary>
        /// Another predicate constructor with field name, value1 and value2
        /// </summary>
        /// <param name="field">Field name</param>
        /// <param name="op">Operator</param>
        /// <param name="value1">First value</param>
        /// <param name="value2">Second value</param>
        public Predicate(String field, String op, Object value1, Object value2)
            :this(op, value1, value2)
        {
            FieldName = field;
        }

        /// <summary>
        /// Is this predicate of type "between"?
        /// </summary>
        /// <returns>True if this predicate has Object1 and Object2, false otherwise</returns>
        public bool isBetween()
        {
            return (Object2 != null);
        }

        /// <summary>
        /// Return the inner predicates of this condition
        /// </summary>
        /// <returns>An array of the inner predicates</returns>
        public override Predicate[] GetPredicates()
        {
            return new Predicate[] { this };
        }

        /// <summary>
        /// Get the SQL string for this condition.
        /// </summary>
        /// <param name="provider">A query provider. Mandatory in order to create the proper
        ///     SQL string.</param>
        /// <returns>The SQL string.</returns>
        public override string ToSqlString(IQueryProvider provider)
        {
            // The provider turns the field, operator and values into SQL. The shared wrapping is
            // then added.
            return GetCompleteForm(provider.ResolvePredicateToSqlForm(this));
        }
    }

    /// <summary>
    /// A value of a simple predicate.
    /// </summary>
    [Serializable()]
    public class PredicateValue
    {
        /// <summary>
        /// PredicateValue constructor.
        /// </summary>
        /// <param name="val">The value</param>
        public PredicateValue(object val)
        {
            mValue = val;
        }

        /// <summary>
        /// The value of the query
        /// </summary>
        public Object QueryValue { get { return mValue; } }

        /// <summary>
        /// The solved value
        /// </summary>
        public Object SolvedValue
        {
            // A DateTime is read back from stored ticks. Other values fall back to the original
            // value when nothing has been solved.
            get
            {
                if (bIsDateTime)
                {
                    ulong res = (ulong)mSolved;
                    return new System.DateTime((long)res);
                }

                return mSolved == null ? mValue : mSolved;
            }

            set
            {
                // Dates are kept as ulong ticks so database layers can convert them. The getter
                // rebuilds the DateTime with Kind unspecified.
                if (value is System.DateTime)
                {
                    mSolved = (ulong)((System.DateTime)value).Ticks;
                    bIsDateTime = true;
                }
                else
                {
                    mSolved = value;
                    bIsDateTime = false;
                }
            }
        }

        /// <summary>
        /// The value of this predicate value
        /// </summary>
        Object mValue;

        /// <summary>
        /// The result of executing the predicate with this value.
        /// If the predicate value is a date mSolved will be a ulong containing a DateTime.
        /// This is to be able to translate it later to the proper database format (i.e. for Firebird).
        /// SolvedValue takes this into account when returning the value.
        /// </summary>
        Object mSolved;

        /// <summary>
        /// Whether or not the solved value is a date stored as ulong
        /// </summary>
        private bool bIsDateTime = false;
    }
    #endregion

    /// <summary>
    /// A regular condition, composed of simple predicates interconnected by logical operators (AND, OR).
    /// </summary>
    [Serializable()]
    public class Condition : GenericCondition
    {
        /// <summary>
        /// Members of the condition
        /// </summary>
        public List<GenericCondition> Conditions
            = new List<GenericCondition>();

        /// <summary>
        /// Operators, dimension = number of conditions minus one.
        /// </summary>
        public List<string> Operators
            = new List<string>(); // dimension = Conditions - 1

        /// <summary>
        /// Return the inner predicates of this condition
        /// </summary>
        /// <returns>An array of the inner predicates</returns>
        public override Predicate[] GetPredicates()
        {
            // Flattens nested conditions depth-first into a single list of predicates.
            List<Predicate> predicates = new List<Predicate>();
            foreach (GenericCondition c in Conditions)
                predicates.AddRange(c.GetPredicates());
            return predicates.ToArray();
        }

        /// <summary>
        /// Get the SQL string for this condition.
        /// </summary>
        /// <param name="provider">A query provider. Mandatory in order to create the proper
        ///     SQL string.</param>
        /// <returns>The SQL string.</returns>
        public override string ToSqlString(IQueryProvider provider)
        {
            string res = System.String.Empty;

            // Operator j-1 joins conditions j-1 and j, so Operators must hold Conditions.Count - 1
            // entries or indexing throws. Example: A, B, C with ["AND","OR"] gives "A AND B OR C".
            for (int j = 0; j < Conditions.Count; j++)
            {
                if (j > 0)
                {
                    res += String.Format(" {0} ", Operators[j - 1]);
                }
                res += Conditions[j].ToSqlString(provider);
            }
            res = GetCompleteForm(res);
            return res;
        }
    }
   
    /// <summary>
    /// Query results returned as one list per repository, alongside RepInfos.
    /// </summary>
    public class QueryResult
    {
        public IList[] Result;
        public RepositoryInfo[] RepInfos;
        public EnumQueryObjectType ObjectType;
    }

    public class QueryLinkResult : QueryResult
    {
        public IList[] Linked;
    }
} //namespace Codice.CM.Common
