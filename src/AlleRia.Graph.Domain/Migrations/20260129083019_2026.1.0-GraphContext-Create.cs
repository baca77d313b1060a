using AlleRia.Graph.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Pgvector;

#nullable disable

namespace AlleRia.Graph.Domain.Migrations
{
    public partial class _2026_1_0_GraphContext_Create : Migration
    {
    }
}
