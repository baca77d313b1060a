/*
 * Builds the whole Graph schema in PostgreSQL: a table of node types and the edge types between
 * them, the nodes and edges that use those types, one shared Properties table that any of the four
 * can own, vector embeddings of property text, and validation rules. Up turns on the pgvector
 * extension and creates the tables so that each referenced table exists before any table that
 * points at it. It then adds indexes on the foreign-key and lookup columns. Down drops the tables
 * in the reverse order of their dependencies.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Pgvector;

namespace AlleRia.Graph.Domain.Migrations
{
    /// <inheritdoc />
    public partial class _2026_1_0_GraphContext_Create : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Runs first because every table below is created with schema "Graph". Down never
            // drops this schema, so it remains after a rollback.
            migrationBuilder.EnsureSchema(
                name: "Graph");

            // The Npgsql extension annotation makes the database load pgvector. The "vector(768)"
            // column type on PropertyVectors depends on it, so this step has to come before that
            // table is created.
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:PostgresExtension:vector", ",,");

            // NodeTypes goes first because EdgeTypes, Nodes and Properties all hold keys into it.
            // Its key is a string of up to 100 characters, not a uuid. Every column that points at
            // it (TypeId, EdgeTypes.SourceId and TargetId, Properties.NodeTypeId) therefore uses
            // the same character varying(100) type.
            migrationBuilder.CreateTable(
                name: "NodeTypes",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Description = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    Icon = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    IconOpen = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    ComponentView = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    IsSystem = table.Column<bool>(type: "boolean", nullable: false),
                    IsRoot = table.Column<bool>(type: "boolean", nullable: false),
                    IsHeader = table.Column<bool>(type: "boolean", nullable: false),
                    AllowRename = table.Column<bool>(type: "boolean", nullable: false),
                    AllowRemove = table.Column<bool>(type: "boolean", nullable: false),
                    AllowMove = table.Column<bool>(type: "boolean", nullable: false),
                    AllowRefresh = table.Column<bool>(type: "boolean", nullable: false),
                    Roles = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    IsNavigable = table.Column<bool>(type: "boolean", nullable: false),
                    Page = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    Category = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Kind = table.Column<int>(type: "integer", nullable: true),
                    PluginId = table.Column<Guid>(type: "uuid", nullable: true),
                    ParentId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NodeTypes", x => x.Id);
                    // Lets a node type point at another node type as its parent. No onDelete is
                    // given, so the action is no action. A parent type that still has child types
                    // cannot be deleted unless those children are removed in the same statement.
                    table.ForeignKey(
                        name: "FK_NodeTypes_NodeTypes_ParentId",
                        column: x => x.ParentId,
                        principalSchema: "Graph",
                        principalTable: "NodeTypes",
                        principalColumn: "Id");
                });

            // Edge types connect two node types, not two nodes. They can only be created after
            // NodeTypes, since both SourceId and TargetId reference that table.
            migrationBuilder.CreateTable(
                name: "EdgeTypes",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Weight = table.Column<double>(type: "double precision", nullable: false),
                    Direction = table.Column<int>(type: "integer", nullable: false),
                    SourceId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    TargetId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: true),
                    Description = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    IsMultiple = table.Column<bool>(type: "boolean", nullable: false),
                    IsSoft = table.Column<bool>(type: "boolean", nullable: false),
                    IsImmutable = table.Column<bool>(type: "boolean", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EdgeTypes", x => x.Id);
                    // With cascade, deleting a node type also deletes every edge type that starts
                    // at it. Those edge types' own Properties rows then go too, through
                    // fk_EdgeType_Properties.
                    table.ForeignKey(
                        name: "FK_EdgeTypes_NodeTypes_SourceId",
                        column: x => x.SourceId,
                        principalSchema: "Graph",
                        principalTable: "NodeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Points at the same principal table as the source key and also cascades.
                    // PostgreSQL accepts two cascade paths into one table, so an edge type whose
                    // source and target are the same node type is simply deleted once.
                    table.ForeignKey(
                        name: "FK_EdgeTypes_NodeTypes_TargetId",
                        column: x => x.TargetId,
                        principalSchema: "Graph",
                        principalTable: "NodeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nodes are created after NodeTypes and before Edges and Properties, which both
            // reference Nodes.Id. Position is a non-null integer with no database default, so
            // every insert has to supply it.
            migrationBuilder.CreateTable(
                name: "Nodes",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    TypeId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: true),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: true),
                    Position = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Nodes", x => x.Id);
                    // Cascading from the type means deleting one NodeTypes row can remove every
                    // node of that type. That delete then runs on into those nodes' edges,
                    // properties and vectors.
                    table.ForeignKey(
                        name: "FK_Nodes_NodeTypes_TypeId",
                        column: x => x.TypeId,
                        principalSchema: "Graph",
                        principalTable: "NodeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Builds the node tree. Like the node-type parent key, it has no delete
                    // action. Removing a node that still has children fails unless the children
                    // are deleted in the same statement, for example by the type cascade above.
                    table.ForeignKey(
                        name: "FK_Nodes_Nodes_ParentId",
                        column: x => x.ParentId,
                        principalSchema: "Graph",
                        principalTable: "Nodes",
                        principalColumn: "Id");
                });

            // Edges join two concrete nodes. Unlike EdgeTypes, they store no direction or flags,
            // only label, weight, active state and kind.
            migrationBuilder.CreateTable(
                name: "Edges",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Weight = table.Column<double>(type: "double precision", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: true),
                    SourceId = table.Column<Guid>(type: "uuid", nullable: false),
                    TargetId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Edges", x => x.Id);
                    // Deleting either endpoint node deletes the edge. Each cascade is backed by
                    // IX_Edges_SourceId or IX_Edges_TargetId, so PostgreSQL can find the dependent
                    // rows without scanning the table.
                    table.ForeignKey(
                        name: "FK_Edges_Nodes_SourceId",
                        column: x => x.SourceId,
                        principalSchema: "Graph",
                        principalTable: "Nodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Edges_Nodes_TargetId",
                        column: x => x.TargetId,
                        principalSchema: "Graph",
                        principalTable: "Nodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One table holds the properties of all four owner kinds; the Discriminator column
            // separates the row shapes. NodeId, EdgeId, NodeTypeId and EdgeTypeId are all
            // nullable, and each has its own foreign key. The columns with defaultValue get that
            // value from the database when an insert leaves them out. For example, a row inserted
            // without IsActive, Position, IsRequired or IsLocked is stored as true, 0, false and
            // false.
            migrationBuilder.CreateTable(
                name: "Properties",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Discriminator = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    Value = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    Position = table.Column<int>(type: "integer", nullable: false, defaultValue: 0),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    Type = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    Scope = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    IsLocked = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    NodeId = table.Column<Guid>(type: "uuid", nullable: true),
                    SourceNodeTypePropertyId = table.Column<Guid>(type: "uuid", nullable: true),
                    ComponentTypeId = table.Column<Guid>(type: "uuid", nullable: true),
                    EdgeId = table.Column<Guid>(type: "uuid", nullable: true),
                    NodeTypeId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    DefaultValue = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    AllowedValues = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    EdgeTypeId = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Properties", x => x.Id);
                    // Each of the four owner keys cascades. Whichever owner is deleted, the
                    // Properties rows attached to it go as well, and then their PropertyVectors.
                    table.ForeignKey(
                        name: "fk_EdgeType_Properties",
                        column: x => x.EdgeTypeId,
                        principalSchema: "Graph",
                        principalTable: "EdgeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "fk_Edge_Properties",
                        column: x => x.EdgeId,
                        principalSchema: "Graph",
                        principalTable: "Edges",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "fk_NodeType_Properties",
                        column: x => x.NodeTypeId,
                        principalSchema: "Graph",
                        principalTable: "NodeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "fk_Node_Properties",
                        column: x => x.NodeId,
                        principalSchema: "Graph",
                        principalTable: "Nodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Self-reference from one property to another property row. SetNull means
                    // deleting the referenced row keeps the rows that point at it and only clears
                    // their SourceNodeTypePropertyId.
                    table.ForeignKey(
                        name: "fk_SourceNodeTypeProperty_Properties",
                        column: x => x.SourceNodeTypePropertyId,
                        principalSchema: "Graph",
                        principalTable: "Properties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Stores one or more embeddings per property. ChunkIndex and TotalChunks let long text
            // be split across several rows for the same PropertyId. CreatedAt and UpdatedAt are
            // plain bigint values, not timestamp columns.
            migrationBuilder.CreateTable(
                name: "PropertyVectors",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PropertyId = table.Column<Guid>(type: "uuid", nullable: false),
                    Provider = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    ModelId = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    ModelVersion = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Quantization = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Embedding = table.Column<Vector>(type: "vector(768)", nullable: false),
                    TextSnapshot = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                    ChunkIndex = table.Column<int>(type: "integer", nullable: true),
                    TotalChunks = table.Column<int>(type: "integer", nullable: true),
                    CreatedAt = table.Column<long>(type: "bigint", nullable: false),
                    UpdatedAt = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    // Embedding is a non-null vector(768). pgvector rejects a vector with any
                    // other number of dimensions, so every model written here must produce 768
                    // values.
                    table.PrimaryKey("PK_PropertyVectors", x => x.Id);
                    // Cascade removes a property's vectors together with the property, so no
                    // embedding outlives the text it was built from.
                    table.ForeignKey(
                        name: "fk_Property_PropertyVectors",
                        column: x => x.PropertyId,
                        principalSchema: "Graph",
                        principalTable: "Properties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Rules can form a tree through ParentId and may point at a property. ScopeId,
            // OperandId, TargetTypeId and RuleTypeId are plain integers with no foreign key in
            // this schema. Severity defaults to 1 and Order to 0 when an insert omits them.
            migrationBuilder.CreateTable(
                name: "Rules",
                schema: "Graph",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: true),
                    OperandId = table.Column<int>(type: "integer", nullable: true),
                    ScopeId = table.Column<int>(type: "integer", nullable: false),
                    TargetTypeId = table.Column<int>(type: "integer", nullable: true),
                    PropertyId = table.Column<Guid>(type: "uuid", nullable: true),
                    RuleTypeId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    Order = table.Column<int>(type: "integer", nullable: false, defaultValue: 0),
                    Expression = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    Message = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: false),
                    Severity = table.Column<int>(type: "integer", nullable: false, defaultValue: 1),
                    CreatedAt = table.Column<long>(type: "bigint", nullable: false),
                    ModifiedAt = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Rules", x => x.Id);
                    // Restrict blocks deleting a rule while any rule still has it as parent. Child
                    // rules must be removed or re-parented before the parent can go.
                    table.ForeignKey(
                        name: "fk_Rule_Parent",
                        column: x => x.ParentId,
                        principalSchema: "Graph",
                        principalTable: "Rules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // SetNull means deleting a property, directly or by a cascade from its owner,
                    // keeps its rules and only clears their PropertyId.
                    table.ForeignKey(
                        name: "fk_Rule_Property",
                        column: x => x.PropertyId,
                        principalSchema: "Graph",
                        principalTable: "Properties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // PostgreSQL does not index referencing columns on its own. The indexes from here on
            // cover the foreign-key columns, which the cascade and set-null actions above and
            // joins on these keys use. They come after all the tables because they need those
            // tables to exist.
            migrationBuilder.CreateIndex(
                name: "IX_Edges_SourceId",
                schema: "Graph",
                table: "Edges",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_Edges_TargetId",
                schema: "Graph",
                table: "Edges",
                column: "TargetId");

            migrationBuilder.CreateIndex(
                name: "IX_EdgeTypes_SourceId",
                schema: "Graph",
                table: "EdgeTypes",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_EdgeTypes_TargetId",
                schema: "Graph",
                table: "EdgeTypes",
                column: "TargetId");

            migrationBuilder.CreateIndex(
                name: "IX_Nodes_ParentId",
                schema: "Graph",
                table: "Nodes",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_Nodes_TypeId",
                schema: "Graph",
                table: "Nodes",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_NodeTypes_ParentId",
                schema: "Graph",
                table: "NodeTypes",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_Properties_Discriminator",
                schema: "Graph",
                table: "Properties",
                column: "Discriminator");

            migrationBuilder.CreateIndex(
                name: "IX_Properties_EdgeId",
                schema: "Graph",
                table: "Properties",
                column: "EdgeId");

            // Unique on the pair (EdgeId, Name), so one edge cannot have two properties with the
            // same name. PostgreSQL treats NULLs in a unique index as distinct. Rows owned by a
            // node, with EdgeId null, therefore never collide here, even when their names match.
            migrationBuilder.CreateIndex(
                name: "IX_Properties_EdgeId_Name",
                schema: "Graph",
                table: "Properties",
                columns: new[] { "EdgeId", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Properties_EdgeTypeId",
                schema: "Graph",
                table: "Properties",
                column: "EdgeTypeId");

            // Same rule for edge-type properties. Two rows with the same EdgeTypeId and Name
            // "Color" are rejected, while two rows with EdgeTypeId null and Name "Color" are both
            // accepted.
            migrationBuilder.CreateIndex(
                name: "IX_Properties_EdgeTypeId_Name",
                schema: "Graph",
                table: "Properties",
                columns: new[] { "EdgeTypeId", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Properties_NodeId",
                schema: "Graph",
                table: "Properties",
                column: "NodeId");

            // Gives property names per node the same uniqueness, so a name can look up a single
            // property on a given node.
            migrationBuilder.CreateIndex(
                name: "IX_Properties_NodeId_Name",
                schema: "Graph",
                table: "Properties",
                columns: new[] { "NodeId", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Properties_NodeTypeId",
                schema: "Graph",
                table: "Properties",
                column: "NodeTypeId");

            // Makes names unique within a node type's properties. The same name can still exist
            // under another node type, because the key is the pair.
            migrationBuilder.CreateIndex(
                name: "IX_Properties_NodeTypeId_Name",
                schema: "Graph",
                table: "Properties",
                columns: new[] { "NodeTypeId", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Properties_SourceNodeTypePropertyId",
                schema: "Graph",
                table: "Properties",
                column: "SourceNodeTypePropertyId");

            // An ivfflat index built with vector_cosine_ops. It serves approximate
            // nearest-neighbour searches only when they order by pgvector's cosine distance
            // operator; queries using L2 or inner-product distance do not use it.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyVectors_Embedding",
                schema: "Graph",
                table: "PropertyVectors",
                column: "Embedding")
                .Annotation("Npgsql:IndexMethod", "ivfflat")
                .Annotation("Npgsql:IndexOperators", new[] { "vector_cosine_ops" });

            migrationBuilder.CreateIndex(
                name: "IX_PropertyVectors_PropertyId",
                schema: "Graph",
                table: "PropertyVectors",
                column: "PropertyId");

            migrationBuilder.CreateIndex(
                name: "IX_Rules_IsActive",
                schema: "Graph",
                table: "Rules",
                column: "IsActive");

            migrationBuilder.CreateIndex(
                name: "IX_Rules_ParentId",
                schema: "Graph",
                table: "Rules",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_Rules_PropertyId",
                schema: "Graph",
                table: "Rules",
                column: "PropertyId");

            migrationBuilder.CreateIndex(
                name: "IX_Rules_RuleTypeId",
                schema: "Graph",
                table: "Rules",
                column: "RuleTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_Rules_ScopeId",
                schema: "Graph",
                table: "Rules",
                column: "ScopeId");

            // Composite index on ScopeId then Order. It serves loading the rules of one scope
            // already sorted by their Order value.
            migrationBuilder.CreateIndex(
                name: "IX_Rules_ScopeId_Order",
                schema: "Graph",
                table: "Rules",
                columns: new[] { "ScopeId", "Order" });

            migrationBuilder.CreateIndex(
                name: "IX_Rules_TargetTypeId",
                schema: "Graph",
                table: "Rules",
                column: "TargetTypeId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops each dependent table before the tables it references. PropertyVectors and
            // Rules go first because both point at Properties. Properties goes next, before Edges,
            // EdgeTypes, Nodes and NodeTypes, which it references. In PostgreSQL, dropping a table
            // also drops its indexes, so Down needs no DropIndex calls.
            migrationBuilder.DropTable(
                name: "PropertyVectors",
                schema: "Graph");

            migrationBuilder.DropTable(
                name: "Rules",
                schema: "Graph");

            migrationBuilder.DropTable(
                name: "Properties",
                schema: "Graph");

            migrationBuilder.DropTable(
                name: "EdgeTypes",
                schema: "Graph");

            // Edges must go before Nodes because both of its endpoint keys reference Nodes.
            // EdgeTypes, dropped just above, only depends on NodeTypes.
            migrationBuilder.DropTable(
                name: "Edges",
                schema: "Graph");

            migrationBuilder.DropTable(
                name: "Nodes",
                schema: "Graph");

            // NodeTypes goes last because every other table pointed at it, directly or through
            // Nodes. The vector extension enabled in Up is not removed here.
            migrationBuilder.DropTable(
                name: "NodeTypes",
                schema: "Graph");
        }
    }
}
