// Part of the SQL Server Compact EF provider stand-in: turns Entity Framework command trees into SQLite SQL.
// Each relational node becomes a nested SELECT whose columns get unique names (c1, c2, ...); a shape maps the
// properties of the node's element (entity, row or nested rows of a join) to those columns.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace System.Data.Entity.SqlServerCompact
{
    /// <summary>
    /// The SQL here uses SQLite's dialect: LIMIT and OFFSET, ||, instr, lower, length and
    /// last_insert_rowid. The real generator writes SQL Server Compact's dialect instead: TOP or
    /// OFFSET ... FETCH, + for string concatenation, CHARINDEX and LEN. SQL captured from these
    /// commands therefore does not match the real provider's text.
    /// </summary>
    internal sealed class SqlGenerator
    {
        private sealed class Shape
        {
            public string Column;
            public readonly List<string> Names = new List<string>();
            public readonly Dictionary<string, Shape> Members = new Dictionary<string, Shape>();

            public void Add(string name, Shape member)
            {
                Names.Add(name);
                Members[name] = member;
            }

            public IEnumerable<string> Leaves()
            {
                return Column != null ? new[] { Column } : Names.SelectMany(p => Members[p].Leaves());
            }
        }

        /// <summary>Variable bound to an input: its alias (null for the target table of DML) and shape</summary>
        private sealed class Binding
        {
            public string Alias;
            public Shape Shape;

            public string Column(Shape leaf)
            {
                return Alias == null ? Quote(leaf.Column) : Alias + "." + leaf.Column;
            }
        }

        private sealed class Rel
        {
            public string Sql;
            public string From;
            public Shape Shape;
            public List<string> Order = new List<string>();
        }

        private readonly DbCommand m_command;
        private readonly Dictionary<string, Binding> m_vars = new Dictionary<string, Binding>();
        private int m_columns;
        private int m_aliases;

        public SqlGenerator(DbCommand command)
        {
            m_command = command;
        }

        public void Generate(DbCommandTree tree)
        {
            foreach (var p in tree.Parameters)
                AddParameter(p.Key, p.Value, null);

            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                m_command.CommandText = Translate(query.Query).Sql;
                return;
            }

            var insert = tree as DbInsertCommandTree;
            if (insert != null)
            {
                var table = BindTable(insert.Target);
                var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                m_command.CommandText = sets.Count == 0
                    ? "INSERT INTO " + table + " DEFAULT VALUES;"
                    : "INSERT INTO " + table + " (" + string.Join(", ", sets.Select(p => Scalar(p.Property))) + ") VALUES ("
                      + string.Join(", ", sets.Select(p => Value(p.Value))) + ");";
                // SQL Server Compact runs one statement per command, so the real provider sends
                // the insert and the read-back as separate commands and finds the new row through
                // @@IDENTITY. Here both go into one SQLite batch, and the row is found by its
                // rowid.
                if (insert.Returning != null)
                    m_command.CommandText += Returning(insert.Returning, table, "rowid = last_insert_rowid()");
                return;
            }

            var update = tree as DbUpdateCommandTree;
            if (update != null)
            {
                var table = BindTable(update.Target);
                var sets = update.SetClauses.Cast<DbSetClause>().ToList();
                var where = Scalar(update.Predicate);
                var key = Quote(((EntityType)update.Target.VariableType.EdmType).KeyMembers[0].Name);
                var assign = sets.Count == 0
                    ? key + " = " + key
                    : string.Join(", ", sets.Select(p => Scalar(p.Property) + " = " + Value(p.Value)));
                m_command.CommandText = "UPDATE " + table + " SET " + assign + " WHERE " + where + ";";
                return;
            }

            var delete = tree as DbDeleteCommandTree;
            if (delete != null)
            {
                var table = BindTable(delete.Target);
                m_command.CommandText = "DELETE FROM " + table + " WHERE " + Scalar(delete.Predicate) + ";";
                return;
            }

            throw new NotSupportedException("SQL Server Compact stand-in: " + tree.CommandTreeKind);
        }

        #region DML

        private string BindTable(DbExpressionBinding target)
        {
            var set = (EntitySet)((DbScanExpression)target.Expression).Target;
            var shape = new Shape();
            foreach (var p in set.ElementType.Properties)
                shape.Add(p.Name, new Shape { Column = p.Name });
            m_vars[target.VariableName] = new Binding { Shape = shape };
            return Quote(set.Table ?? set.Name);
        }

        private string Returning(DbExpression returning, string table, string where)
        {
            var row = (DbNewInstanceExpression)returning;
            var props = Properties(row.ResultType.EdmType);
            var cols = row.Arguments.Select((p, i) => Scalar(p) + " AS " + Quote(props[i].Name));
            return " SELECT " + string.Join(", ", cols) + " FROM " + table + " WHERE " + where + ";";
        }

        private string Value(DbExpression value)
        {
            var constant = value as DbConstantExpression;
            if (constant == null)
                return Scalar(value);
            var name = "p" + m_command.Parameters.Count;
            AddParameter(name, constant.ResultType, constant.Value);
            return "@" + name;
        }

        private void AddParameter(string name, TypeUsage type, object value)
        {
            var parameter = m_command.CreateParameter();
            parameter.ParameterName = name;
            var primitive = type.EdmType as PrimitiveType;
            if (primitive != null)
                parameter.DbType = DbTypeOf(primitive.PrimitiveTypeKind);
            parameter.Value = value ?? DBNull.Value;
            m_command.Parameters.Add(parameter);
        }

        private static DbType DbTypeOf(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte: return DbType.Byte;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.Guid: return DbType.Guid;
                case PrimitiveTypeKind.Single: return DbType.Single;
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                default: return DbType.String;
            }
        }

        #endregion

        #region Relational nodes

        private Rel Translate(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                {
                    var set = (EntitySet)((DbScanExpression)e).Target;
                    var shape = new Shape();
                    var cols = new List<string>();
                    foreach (var p in set.ElementType.Properties)
                    {
                        var c = NewColumn();
                        cols.Add(Quote(p.Name) + " AS " + c);
                        shape.Add(p.Name, new Shape { Column = c });
                    }
                    return new Rel { Sql = "SELECT " + string.Join(", ", cols) + " FROM " + Quote(set.Table ?? set.Name), Shape = shape };
                }
                case DbExpressionKind.Filter:
                {
                    var filter = (DbFilterExpression)e;
                    var input = Translate(filter.Input.Expression);
                    var from = Source(input, filter.Input.VariableName);
                    return new Rel
                    {
                        Sql = "SELECT * FROM " + from + " WHERE " + Scalar(filter.Predicate) + OrderBy(input, m_vars[filter.Input.VariableName]),
                        Shape = input.Shape,
                        Order = input.Order,
                    };
                }
                case DbExpressionKind.Project:
                {
                    var project = (DbProjectExpression)e;
                    var input = Translate(project.Input.Expression);
                    var from = Source(input, project.Input.VariableName);
                    var binding = m_vars[project.Input.VariableName];
                    var cols = new List<KeyValuePair<string, string>>();
                    var shape = Flatten(project.Projection, cols);
                    var order = new List<string>();
                    foreach (var o in input.Order)
                    {
                        var parts = o.Split(' ');
                        var col = cols.FirstOrDefault(p => p.Key == binding.Column(new Shape { Column = parts[0] }));
                        if (col.Value == null)
                            break;
                        order.Add(col.Value + " " + parts[1]);
                    }
                    return new Rel
                    {
                        Sql = "SELECT " + Columns(cols) + " FROM " + from + OrderBy(input, binding),
                        Shape = shape,
                        Order = order,
                    };
                }
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                {
                    var join = (DbJoinExpression)e;
                    var kind = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT OUTER JOIN ";
                    return Join(new[] { join.Left, join.Right }, kind, join.JoinCondition);
                }
                case DbExpressionKind.CrossJoin:
                    return Join(((DbCrossJoinExpression)e).Inputs, " CROSS JOIN ", null);
                case DbExpressionKind.GroupBy:
                {
                    var group = (DbGroupByExpression)e;
                    var input = Translate(group.Input.Expression);
                    var from = Source(input, group.Input.VariableName);
                    m_vars[group.Input.GroupVariableName] = m_vars[group.Input.VariableName];
                    var props = Properties(((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType);
                    var keys = group.Keys.Select(Scalar).ToList();
                    var values = keys.Concat(group.Aggregates.Select(Aggregate)).ToList();
                    var shape = new Shape();
                    var cols = new List<KeyValuePair<string, string>>();
                    for (int i = 0; i < values.Count; i++)
                    {
                        var c = NewColumn();
                        cols.Add(new KeyValuePair<string, string>(values[i], c));
                        shape.Add(props[i].Name, new Shape { Column = c });
                    }
                    return new Rel
                    {
                        Sql = "SELECT " + Columns(cols) + " FROM " + from + (keys.Count > 0 ? " GROUP BY " + string.Join(", ", keys) : ""),
                        Shape = shape,
                    };
                }
                case DbExpressionKind.Sort:
                {
                    var sort = (DbSortExpression)e;
                    return Sorted(sort.Input, sort.SortOrder, null);
                }
                case DbExpressionKind.Skip:
                {
                    var skip = (DbSkipExpression)e;
                    // LIMIT -1 OFFSET is SQLite's form for an offset with no row limit; the real
                    // generator writes OFFSET n ROWS for SQL Server Compact.
                    return Sorted(skip.Input, skip.SortOrder, " LIMIT -1 OFFSET " + Scalar(skip.Count));
                }
                case DbExpressionKind.Limit:
                {
                    var limit = (DbLimitExpression)e;
                    var input = Translate(limit.Argument);
                    Binding binding;
                    var from = Source(input, null, out binding);
                    return new Rel
                    {
                        Sql = "SELECT * FROM " + from + OrderBy(input, binding) + " LIMIT " + Scalar(limit.Limit),
                        Shape = input.Shape,
                        Order = input.Order,
                    };
                }
                case DbExpressionKind.Distinct:
                {
                    var input = Translate(((DbDistinctExpression)e).Argument);
                    Binding binding;
                    var from = Source(input, null, out binding);
                    return new Rel
                    {
                        Sql = "SELECT DISTINCT * FROM " + from + OrderBy(input, binding),
                        Shape = input.Shape,
                        Order = input.Order,
                    };
                }
                case DbExpressionKind.NewInstance:
                {
                    // collection of constant rows
                    var selects = new List<string>();
                    Shape shape = null;
                    foreach (var element in ((DbNewInstanceExpression)e).Arguments)
                    {
                        var cols = new List<KeyValuePair<string, string>>();
                        var s = Flatten(element, cols);
                        shape = shape ?? s;
                        selects.Add("SELECT " + Columns(cols));
                    }
                    if (shape == null)
                    {
                        var c = NewColumn();
                        return new Rel { Sql = "SELECT NULL AS " + c + " WHERE 0", Shape = new Shape { Column = c } };
                    }
                    return new Rel { Sql = string.Join(" UNION ALL ", selects), Shape = shape };
                }
                default:
                    // Relational kinds outside this switch throw, including some the real
                    // generator translates, such as UnionAll.
                    throw new NotSupportedException("SQL Server Compact stand-in: " + e.ExpressionKind);
            }
        }

        /// <summary>
        /// The FROM item of an input, binding its variable. A join's own FROM clause is used as it is (its
        /// columns have unique names, so they need no alias); any other input becomes an aliased subquery.
        /// </summary>
        private string Source(Rel input, string variable, out Binding binding)
        {
            binding = new Binding { Alias = input.From != null ? null : NewAlias(), Shape = input.Shape };
            if (variable != null)
                m_vars[variable] = binding;
            return input.From ?? "(" + input.Sql + ") AS " + binding.Alias;
        }

        private string Source(Rel input, string variable)
        {
            Binding binding;
            return Source(input, variable, out binding);
        }

        private Rel Join(IList<DbExpressionBinding> inputs, string kind, DbExpression condition)
        {
            var shape = new Shape();
            var from = new StringBuilder();
            foreach (var input in inputs)
            {
                var rel = Translate(input.Expression);
                if (from.Length > 0)
                {
                    from.Append(kind);
                    if (rel.From != null)
                        rel = new Rel { Sql = rel.Sql, Shape = rel.Shape };
                }
                from.Append(Source(rel, input.VariableName));
                shape.Add(input.VariableName, rel.Shape);
            }
            if (condition != null)
                from.Append(" ON " + Scalar(condition));
            return new Rel { Sql = "SELECT * FROM " + from, From = from.ToString(), Shape = shape };
        }

        private Rel Sorted(DbExpressionBinding input, IList<DbSortClause> sortOrder, string tail)
        {
            var rel = Translate(input.Expression);
            var from = Source(rel, input.VariableName);
            var cols = new List<KeyValuePair<string, string>>();
            var order = new List<string>();
            foreach (var clause in sortOrder)
            {
                var c = NewColumn();
                cols.Add(new KeyValuePair<string, string>(Scalar(clause.Expression), c));
                order.Add(c + (clause.Ascending ? " ASC" : " DESC"));
            }
            return new Rel
            {
                Sql = "SELECT *, " + Columns(cols) + " FROM " + from + " ORDER BY " + string.Join(", ", order) + tail,
                Shape = rel.Shape,
                Order = order,
            };
        }

        /// <summary>Columns of a projection: (expression, new column name) pairs and the shape that names them</summary>
        private Shape Flatten(DbExpression e, List<KeyValuePair<string, string>> cols)
        {
            var type = e.ResultType.EdmType;
            if (type is PrimitiveType || type is EnumType)
            {
                var c = NewColumn();
                cols.Add(new KeyValuePair<string, string>(Scalar(e), c));
                return new Shape { Column = c };
            }
            var shape = new Shape();
            var props = Properties(type);
            var instance = e as DbNewInstanceExpression;
            if (instance != null)
            {
                for (int i = 0; i < props.Count; i++)
                    shape.Add(props[i].Name, Flatten(instance.Arguments[i], cols));
                return shape;
            }
            Binding binding;
            var source = Resolve(e, out binding);
            return Copy(source, binding, cols);
        }

        private Shape Copy(Shape source, Binding binding, List<KeyValuePair<string, string>> cols)
        {
            if (source.Column != null)
            {
                var c = NewColumn();
                cols.Add(new KeyValuePair<string, string>(binding.Column(source), c));
                return new Shape { Column = c };
            }
            var shape = new Shape();
            foreach (var name in source.Names)
                shape.Add(name, Copy(source.Members[name], binding, cols));
            return shape;
        }

        private static string Columns(List<KeyValuePair<string, string>> cols)
        {
            return string.Join(", ", cols.Select(p => p.Key + " AS " + p.Value));
        }

        private static string OrderBy(Rel input, Binding binding)
        {
            return input.Order.Count == 0 ? "" : " ORDER BY " + string.Join(", ", input.Order.Select(p => binding.Column(new Shape { Column = p.Split(' ')[0] }) + " " + p.Split(' ')[1]));
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            if (function == null)
                throw new NotSupportedException("SQL Server Compact stand-in: group aggregate");
            return function.Function.Name.ToUpperInvariant() + "(" + (function.Distinct ? "DISTINCT " : "") + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
        }

        #endregion

        #region Scalar expressions

        private Shape Resolve(DbExpression e, out Binding binding)
        {
            if (e.ExpressionKind == DbExpressionKind.VariableReference)
            {
                binding = m_vars[((DbVariableReferenceExpression)e).VariableName];
                return binding.Shape;
            }
            if (e.ExpressionKind == DbExpressionKind.Property)
            {
                var property = (DbPropertyExpression)e;
                return Resolve(property.Instance, out binding).Members[property.Property.Name];
            }
            throw new NotSupportedException("SQL Server Compact stand-in: " + e.ExpressionKind + " as a row");
        }

        private string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return Constant(((DbConstantExpression)e).Value);
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.VariableReference:
                case DbExpressionKind.Property:
                {
                    Binding binding;
                    var shape = Resolve(e, out binding);
                    if (shape.Column == null)
                        throw new NotSupportedException("SQL Server Compact stand-in: a row used as a value");
                    return binding.Column(shape);
                }
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Plus: return Binary(e, " + ");
                case DbExpressionKind.Minus: return Binary(e, " - ");
                case DbExpressionKind.Multiply: return Binary(e, " * ");
                case DbExpressionKind.Divide: return Binary(e, " / ");
                case DbExpressionKind.Modulo: return Binary(e, " % ");
                case DbExpressionKind.Not:
                    return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.UnaryMinus:
                    return "(-" + Scalar(((DbUnaryExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                {
                    var argument = ((DbIsNullExpression)e).Argument;
                    if (argument.ResultType.EdmType is PrimitiveType || argument.ResultType.EdmType is EnumType)
                        return "(" + Scalar(argument) + " IS NULL)";
                    Binding binding;
                    var shape = Resolve(argument, out binding);
                    return "(" + binding.Column(new Shape { Column = shape.Leaves().First() }) + " IS NULL)";
                }
                case DbExpressionKind.Like:
                {
                    var like = (DbLikeExpression)e;
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern)
                           + (like.Escape.ExpressionKind == DbExpressionKind.Null ? "" : " ESCAPE " + Scalar(like.Escape)) + ")";
                }
                case DbExpressionKind.Case:
                {
                    var @case = (DbCaseExpression)e;
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < @case.When.Count; i++)
                        sql.Append(" WHEN " + Scalar(@case.When[i]) + " THEN " + Scalar(@case.Then[i]));
                    return sql.Append(" ELSE " + Scalar(@case.Else) + " END").ToString();
                }
                case DbExpressionKind.Cast:
                {
                    var cast = (DbCastExpression)e;
                    var type = StorageClass(((PrimitiveType)cast.ResultType.EdmType).PrimitiveTypeKind);
                    return type == null ? Scalar(cast.Argument) : "CAST(" + Scalar(cast.Argument) + " AS " + type + ")";
                }
                case DbExpressionKind.Function:
                    return Function((DbFunctionExpression)e);
                case DbExpressionKind.Element:
                {
                    var input = Translate(((DbElementExpression)e).Argument);
                    Binding binding;
                    var from = Source(input, null, out binding);
                    return "(SELECT " + binding.Column(new Shape { Column = input.Shape.Leaves().First() }) + " FROM " + from + OrderBy(input, binding) + " LIMIT 1)";
                }
                case DbExpressionKind.IsEmpty:
                    return "(NOT EXISTS (" + Translate(((DbIsEmptyExpression)e).Argument).Sql + "))";
                default:
                    throw new NotSupportedException("SQL Server Compact stand-in: " + e.ExpressionKind);
            }
        }

        private string Binary(DbExpression e, string op)
        {
            var binary = (DbBinaryExpression)e;
            return "(" + Scalar(binary.Left) + op + Scalar(binary.Right) + ")";
        }

        private static string StorageClass(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean:
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                case PrimitiveTypeKind.Int64:
                    return "INTEGER";
                case PrimitiveTypeKind.Double:
                case PrimitiveTypeKind.Single:
                    return "REAL";
                case PrimitiveTypeKind.Decimal:
                    return "NUMERIC";
                case PrimitiveTypeKind.String:
                case PrimitiveTypeKind.Guid:
                    return "TEXT";
                case PrimitiveTypeKind.Binary:
                    return "BLOB";
                // Casts to DateTime and any other kind without a storage class here leave the
                // argument unconverted, where the real generator emits a CAST to the SQL Server
                // Compact type.
                default:
                    return null;
            }
        }

        private string Function(DbFunctionExpression e)
        {
            var args = e.Arguments.Select(Scalar).ToList();
            if (e.Function.NamespaceName != "Edm")
                return e.Function.Name + "(" + string.Join(", ", args) + ")";
            switch (e.Function.Name)
            {
                case "Concat": return "(" + args[0] + " || " + args[1] + ")";
                // like SQL Server Compact's collation: not case-sensitive
                case "IndexOf": return "instr(lower(" + args[1] + "), lower(" + args[0] + "))";
                case "Length": return "length(" + args[0] + ")";
                default:
                    // Only three canonical functions are translated here. Any other, such as
                    // ToUpper, Trim, Substring or the date-part functions, throws, where the real
                    // generator maps them to SQL Server Compact functions such as UPPER, LTRIM,
                    // RTRIM, SUBSTRING and DATEPART.
                    throw new NotSupportedException("SQL Server Compact stand-in: function " + e.Function.Name);
            }
        }

        private static string Constant(object value)
        {
            if (value == null)
                return "NULL";
            if (value is string)
                return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is DateTime)
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.') + "'";
            if (value is byte[])
                return "X'" + BitConverter.ToString((byte[])value).Replace("-", "") + "'";
            if (value is Guid)
                return "'" + value + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        private static IList<EdmProperty> Properties(EdmType type)
        {
            var row = type as RowType;
            if (row != null)
                return row.Properties;
            var structural = type as EntityType;
            if (structural != null)
                return structural.Properties;
            return ((ComplexType)type).Properties;
        }

        private string NewColumn()
        {
            return "c" + (++m_columns);
        }

        private string NewAlias()
        {
            return "t" + (++m_aliases);
        }

        private static string Quote(string name)
        {
            // A name containing ] is written as it is here, whereas the real generator doubles
            // each ] inside the brackets.
            return "[" + name + "]";
        }
    }
}
