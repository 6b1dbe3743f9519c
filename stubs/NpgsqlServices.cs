// Stand-in for an Entity Framework 6 provider for PostgreSQL (none is served here). It hands the database work
// on to Npgsql and writes SQL only for the command trees that the service's jobs produce: scans, filters,
// projections and limits with comparisons, AND/OR/NOT, IS NULL and ToUpper, and single-row insert, update and
// delete. Every value goes into the command as a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;
using Npgsql;

namespace CloudJourneyApi.Stubs
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // A fixed token; the real provider takes it from the server version of the open
            // connection.
            return "9";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand command = NpgsqlFactory.Instance.CreateCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            foreach (KeyValuePair<string, TypeUsage> parameter in commandTree.Parameters)
            {
                SqlGenerator.AddParameter(command, parameter.Key, parameter.Value, null);
            }
            return CreateCommandDefinition(command);
        }
    }

    public class NpgsqlManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Only four store types are declared, so model properties of other primitive kinds cannot
        /// be mapped and GetStoreType throws for them, unlike the real provider's full type list.
        /// </summary>
        private const string Types =
            "<ProviderManifest Namespace=\"Npgsql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>" +
            "<Type Name=\"uuid\" PrimitiveTypeKind=\"Guid\" />" +
            "<Type Name=\"int4\" PrimitiveTypeKind=\"Int32\" />" +
            "<Type Name=\"numeric\" PrimitiveTypeKind=\"Decimal\"><FacetDescriptions>" +
            "<Precision Minimum=\"1\" Maximum=\"1000\" DefaultValue=\"18\" Constant=\"false\" />" +
            "<Scale Minimum=\"0\" Maximum=\"1000\" DefaultValue=\"2\" Constant=\"false\" /></FacetDescriptions></Type>" +
            "<Type Name=\"text\" PrimitiveTypeKind=\"String\"><FacetDescriptions>" +
            "<MaxLength DefaultValue=\"1073741823\" Constant=\"true\" />" +
            "<Unicode DefaultValue=\"true\" Constant=\"true\" />" +
            "<FixedLength DefaultValue=\"false\" Constant=\"true\" /></FacetDescriptions></Type>" +
            "</Types></ProviderManifest>";

        public NpgsqlManifest()
            : base(XmlReader.Create(new StringReader(Types)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return Usage((PrimitiveType)((PrimitiveType)storeType.EdmType).GetEdmPrimitiveType(), storeType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            PrimitiveTypeKind kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            return Usage(GetStoreTypes().First(t => t.PrimitiveTypeKind == kind), edmType);
        }

        private static TypeUsage Usage(PrimitiveType type, TypeUsage facets)
        {
            Facet precision, scale;
            switch (type.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(type, true, false);
                case PrimitiveTypeKind.Decimal:
                    if (facets.Facets.TryGetValue(PrecisionFacetName, false, out precision) && precision.Value is byte
                        && facets.Facets.TryGetValue(ScaleFacetName, false, out scale) && scale.Value is byte)
                        return TypeUsage.CreateDecimalTypeUsage(type, (byte)precision.Value, (byte)scale.Value);
                    return TypeUsage.CreateDecimalTypeUsage(type);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(type);
            }
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // The real provider returns store schema information here; this stub throws for every
            // kind.
            throw new NotSupportedException(informationType);
        }
    }

    internal class SqlGenerator
    {
        private static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, "=" }, { DbExpressionKind.NotEquals, "<>" },
            { DbExpressionKind.LessThan, "<" }, { DbExpressionKind.LessThanOrEquals, "<=" },
            { DbExpressionKind.GreaterThan, ">" }, { DbExpressionKind.GreaterThanOrEquals, ">=" },
            { DbExpressionKind.And, "AND" }, { DbExpressionKind.Or, "OR" }
        };

        private readonly DbCommand command;

        public SqlGenerator(DbCommand command)
        {
            this.command = command;
        }

        public static string AddParameter(DbCommand command, string name, TypeUsage type, object value)
        {
            DbParameter p = command.CreateParameter();
            p.ParameterName = name;
            p.DbType = (DbType)Enum.Parse(typeof(DbType), ((PrimitiveType)type.EdmType).PrimitiveTypeKind.ToString());
            p.Value = value;
            command.Parameters.Add(p);
            return "@" + name;
        }

        public string Generate(DbCommandTree tree)
        {
            if (tree is DbQueryCommandTree)
                return Relation(((DbQueryCommandTree)tree).Query);
            var modification = (DbModificationCommandTree)tree;
            string target = Table(modification.Target.Expression);
            string alias = Quote(modification.Target.VariableName);
            // The Returning part of insert and update trees is ignored here, so store-generated
            // values are not read back; the real provider adds a RETURNING clause.
            if (tree is DbInsertCommandTree)
            {
                var clauses = ((DbInsertCommandTree)tree).SetClauses.Cast<DbSetClause>().ToList();
                return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", target,
                    string.Join(", ", clauses.Select(c => Column(c))),
                    string.Join(", ", clauses.Select(c => Scalar(c.Value))));
            }
            if (tree is DbUpdateCommandTree)
            {
                var update = (DbUpdateCommandTree)tree;
                return string.Format("UPDATE {0} AS {1} SET {2} WHERE {3}", target, alias,
                    string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Column(c) + " = " + Scalar(c.Value))),
                    Scalar(update.Predicate));
            }
            return string.Format("DELETE FROM {0} AS {1} WHERE {2}", target, alias, Scalar(((DbDeleteCommandTree)tree).Predicate));
        }

        private string Relation(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + Table(e);
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return "SELECT * FROM (" + Relation(limit.Argument) + ") AS \"Limit\" LIMIT " + Scalar(limit.Limit);
                default:
                    throw new NotSupportedException(e.ExpressionKind.ToString());
            }
        }

        private string From(DbExpressionBinding binding)
        {
            string source = binding.Expression.ExpressionKind == DbExpressionKind.Scan
                ? Table(binding.Expression) : "(" + Relation(binding.Expression) + ")";
            return source + " AS " + Quote(binding.VariableName);
        }

        private string Columns(DbExpression projection)
        {
            var row = projection as DbNewInstanceExpression;
            if (row == null)
                return Scalar(projection) + ".*";
            var names = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(names[i].Name)));
        }

        private string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Property:
                    var property = (DbPropertyExpression)e;
                    return Scalar(property.Instance) + "." + Quote(property.Property.Name);
                case DbExpressionKind.VariableReference:
                    return Quote(((DbVariableReferenceExpression)e).VariableName);
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Constant:
                    return AddParameter(command, "c" + command.Parameters.Count, e.ResultType, ((DbConstantExpression)e).Value);
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.Not:
                    return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Function:
                    var function = (DbFunctionExpression)e;
                    if (function.Function.FullName != "Edm.ToUpper")
                        throw new NotSupportedException(function.Function.FullName);
                    return "UPPER(" + Scalar(function.Arguments[0]) + ")";
                default:
                    string op;
                    if (!Operators.TryGetValue(e.ExpressionKind, out op))
                        throw new NotSupportedException(e.ExpressionKind.ToString());
                    var binary = (DbBinaryExpression)e;
                    return "(" + Scalar(binary.Left) + " " + op + " " + Scalar(binary.Right) + ")";
            }
        }

        private static string Column(DbSetClause clause)
        {
            return Quote(((DbPropertyExpression)clause.Property).Property.Name);
        }

        private static string Table(DbExpression scan)
        {
            EntitySetBase set = ((DbScanExpression)scan).Target;
            return (set.Schema == null ? "" : Quote(set.Schema) + ".") + Quote(set.Table ?? set.Name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
