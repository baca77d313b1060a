using Microsoft.EntityFrameworkCore.Migrations;

namespace AlleRia.Graph.Domain.Migrations
{
    /// <inheritdoc />
    public partial class _2026_1_0_GraphContext_Create : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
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

            migrationBuilder.DropTable(
                name: "Edges",
                schema: "Graph");

            migrationBuilder.DropTable(
                name: "Nodes",
                schema: "Graph");

            migrationBuilder.DropTable(
                name: "NodeTypes",
                schema: "Graph");
        }
    }
}
