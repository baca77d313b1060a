using AlleRia.Graph.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Pgvector;

#nullable disable

namespace AlleRia.Graph.Domain.Migrations
{
    [DbContext(typeof(GraphContext))]
    [Migration("20260129083019_2026.1.0-GraphContext-Create")]
    public partial class _2026_1_0_GraphContext_Create : Migration
    {
    }
}
