// Stand-in for SQL Server Compact 4.0's Entity Framework 6 provider (EntityFramework.SqlServerCompact), which
// cannot be had here. It keeps the provider name, manifest token and SQL Server Compact type names of the model,
// and hands the work to SQLite: EF's store connection is a SQLiteConnection (DbProviderFactories maps the
// invariant name System.Data.SqlServerCe.4.0 to System.Data.SQLite.SQLiteFactory) and the command trees become
// SQL in SQLite's dialect (SqlGenerator.cs).
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml;

namespace System.Data.Entity.SqlServerCompact
{
    /// <summary>
    /// Unlike the real provider, which also creates, checks for and deletes SQL Server Compact
    /// database files, this one overrides only command definitions and manifests, so those calls
    /// reach the DbProviderServices base, which throws.
    /// </summary>
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";

        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new SQLiteCommand();
            new SqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return SqlCeProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqlCeProviderManifest();
        }
    }

    /// <summary>
    /// The SQL Server Compact types that the store model uses
    /// </summary>
    internal sealed class SqlCeProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "4.0";

        /// <summary>
        /// Only seven store types are declared here, where the real manifest also has bigint,
        /// smallint, float, real, money, uniqueidentifier, nchar, varbinary and others.
        /// </summary>
        private const string Manifest = @"<?xml version='1.0' encoding='utf-8'?>
<ProviderManifest Namespace='SqlServerCe' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
  <Types>
    <Type Name='int' PrimitiveTypeKind='Int32' />
    <Type Name='tinyint' PrimitiveTypeKind='Byte' />
    <Type Name='bit' PrimitiveTypeKind='Boolean' />
    <Type Name='datetime' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions><Precision DefaultValue='3' Constant='true' /></FacetDescriptions>
    </Type>
    <Type Name='numeric' PrimitiveTypeKind='Decimal'>
      <FacetDescriptions>
        <Precision Minimum='1' Maximum='38' DefaultValue='18' Constant='false' />
        <Scale Minimum='0' Maximum='38' DefaultValue='0' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='nvarchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='4000' DefaultValue='4000' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='ntext' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength DefaultValue='1073741823' Constant='true' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='image' PrimitiveTypeKind='Binary'>
      <FacetDescriptions>
        <MaxLength DefaultValue='1073741823' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        public SqlCeProviderManifest()
            : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (name)
            {
                case "nvarchar":
                    Facet maxLength;
                    if (storeType.Facets.TryGetValue("MaxLength", false, out maxLength) && !maxLength.IsUnbounded && maxLength.Value != null)
                        return TypeUsage.CreateStringTypeUsage(edm, true, false, (int)maxLength.Value);
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "ntext":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "image":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "numeric":
                    Facet precision, scale;
                    storeType.Facets.TryGetValue("Precision", false, out precision);
                    storeType.Facets.TryGetValue("Scale", false, out scale);
                    return TypeUsage.CreateDecimalTypeUsage(edm,
                        precision == null || precision.Value == null ? (byte)18 : (byte)precision.Value,
                        scale == null || scale.Value == null ? (byte)0 : (byte)scale.Value);
                case "datetime":
                    return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            Func<string, PrimitiveType> store = name => GetStoreTypes().Single(p => p.Name == name);
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    Facet maxLength;
                    if (edmType.Facets.TryGetValue("MaxLength", false, out maxLength) && !maxLength.IsUnbounded && maxLength.Value != null && (int)maxLength.Value <= 4000)
                        return TypeUsage.CreateStringTypeUsage(store("nvarchar"), true, false, (int)maxLength.Value);
                    return TypeUsage.CreateStringTypeUsage(store("ntext"), true, false);
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(store("image"), false);
                case PrimitiveTypeKind.Decimal:
                    Facet precision, scale;
                    edmType.Facets.TryGetValue("Precision", false, out precision);
                    edmType.Facets.TryGetValue("Scale", false, out scale);
                    return TypeUsage.CreateDecimalTypeUsage(store("numeric"),
                        precision == null || precision.Value == null ? (byte)18 : (byte)precision.Value,
                        scale == null || scale.Value == null ? (byte)0 : (byte)scale.Value);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDefaultTypeUsage(store("datetime"));
                default:
                    var match = GetStoreTypes().FirstOrDefault(p => p.PrimitiveTypeKind == kind);
                    if (match == null)
                        throw new NotSupportedException("SQL Server Compact stand-in: no store type for " + kind);
                    return TypeUsage.CreateDefaultTypeUsage(match);
            }
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws in this stub, where the real manifest returns its
            // store schema definition and mapping XML.
            throw new NotSupportedException("SQL Server Compact stand-in: " + informationType);
        }
    }
}
