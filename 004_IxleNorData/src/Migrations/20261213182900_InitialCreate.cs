/*
 * Builds the whole local SQLite schema in one step and removes it again. Up first creates the nine
 * tables that have no foreign keys, then the tables whose keys point at them, so every referenced
 * table exists before its dependents, and it adds all indexes last, once every table is present.
 * Deleting a device, layout, plugin, profile, page, ranked profile or translated profile cascades
 * to their child rows, while parameter mappings block deletion of the parameter they point at.
 * Down drops all twenty tables that Up creates, with children before parents.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IxleNor.Data.src.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every DateTime column here is stored as TEXT because SQLite has no date type.
            // AccessToken and its expiry are nullable, so a row can hold only a refresh token. The
            // Sqlite:Autoincrement annotation makes SQLite never reuse the Id of a deleted row.
            migrationBuilder.CreateTable(
                name: "AuthTokens",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    RefreshToken = table.Column<string>(type: "TEXT", nullable: false),
                    AccessToken = table.Column<string>(type: "TEXT", nullable: true),
                    AccessTokenExpiresUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key and no index below covers UserId, so the schema allows
                    // several token rows for one user.
                    table.PrimaryKey("PK_AuthTokens", x => x.Id);
                });

            // CancelAtPeriodEnd is a bool kept in an INTEGER column as 0 or 1, the same mapping
            // every bool column in this migration uses. CurrentPeriodEnd may be null, while
            // Signature is required.
            migrationBuilder.CreateTable(
                name: "CachedEntitlements",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    Tier = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    CurrentPeriodEnd = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CancelAtPeriodEnd = table.Column<bool>(type: "INTEGER", nullable: false),
                    Signature = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // As with AuthTokens, nothing makes UserId unique, so several entitlement rows
                    // can exist per user.
                    table.PrimaryKey("PK_CachedEntitlements", x => x.Id);
                });

            // LayoutRows and LayoutColumns are nullable, so a device can be stored before any grid
            // size is known. The timestamps are required.
            migrationBuilder.CreateTable(
                name: "ControllerDevices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ModelId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Manufacturer = table.Column<string>(type: "TEXT", nullable: true),
                    MidiPortName = table.Column<string>(type: "TEXT", nullable: true),
                    LayoutRows = table.Column<int>(type: "INTEGER", nullable: true),
                    LayoutColumns = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // IX_ControllerDevices_ModelId, created further down, is unique. A second
                    // device with the same ModelId is rejected even though its Id differs.
                    table.PrimaryKey("PK_ControllerDevices", x => x.Id);
                });

            // Rows and Columns are both required. Together they act as a natural key through a
            // unique index that is created later.
            migrationBuilder.CreateTable(
                name: "ControllerLayouts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Rows = table.Column<int>(type: "INTEGER", nullable: false),
                    Columns = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Because of IX_ControllerLayouts_Rows_Columns, each grid size exists once.
                    // For example, a 2 by 8 layout can be inserted only one time, while a 2 by 4
                    // layout is a separate row.
                    table.PrimaryKey("PK_ControllerLayouts", x => x.Id);
                });

            // All three value columns are required, so a row cannot be saved without both
            // timestamps and a signature.
            migrationBuilder.CreateTable(
                name: "GarrotiaGrants",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LastSeenUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LatestObservedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Signature = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GarrotiaGrants", x => x.Id);
                });

            // There is no Autoincrement annotation here. NodeProfileId has to be supplied by the
            // caller, because it is not generated.
            migrationBuilder.CreateTable(
                name: "NodeProfileImports",
                columns: table => new
                {
                    NodeProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    ImportedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // NodeProfileId is the key, so each value is recorded once and a second insert
                    // with the same NodeProfileId fails. ProfileId has no foreign key, so deleting
                    // a profile leaves these rows in place.
                    table.PrimaryKey("PK_NodeProfileImports", x => x.NodeProfileId);
                });

            // ImageData is a required BLOB, holding the image bytes in the row itself. BlobName
            // may be null.
            migrationBuilder.CreateTable(
                name: "PluginBackgroundImages",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ImageData = table.Column<byte[]>(type: "BLOB", nullable: false),
                    BlobName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PluginBackgroundImages", x => x.Id);
                });

            // The maxLength values are kept in the model, but the column type stays plain TEXT,
            // and SQLite does not limit TEXT by length. The uint colour columns fit in SQLite's
            // signed 64-bit INTEGER, so 0xFFFFFFFF is stored as 4294967295 without overflow. Type,
            // Format and SyncStatus hold enum values as integers.
            migrationBuilder.CreateTable(
                name: "Plugins",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Version = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Vendor = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Category = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    TallavikCategory = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Format = table.Column<int>(type: "INTEGER", nullable: false),
                    Identifier = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Path = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: false),
                    PrimaryColor = table.Column<uint>(type: "INTEGER", nullable: false),
                    SecondaryColor = table.Column<uint>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    BundleName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    ScanningFailed = table.Column<bool>(type: "INTEGER", nullable: false),
                    ScanningErrorMessage = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: true),
                    VendorPrefixedName = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    BackgroundImageId = table.Column<uint>(type: "INTEGER", nullable: false),
                    SyncStatus = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // ConfigurationFile, Parameters, PluginSyncStatuses and Profiles all declare
                    // ON DELETE CASCADE toward this key. That is why Plugins has to exist before
                    // them here and is dropped after them in Down.
                    table.PrimaryKey("PK_Plugins", x => x.Id);
                });

            // Rows are tied to a plugin through the PluginIdentifier string, not through a foreign
            // key to Plugins.Id. A unique index created later allows one row per identifier.
            migrationBuilder.CreateTable(
                name: "RankedProfiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginIdentifier = table.Column<string>(type: "TEXT", nullable: false),
                    FetchedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // RankedParameterPairs references this key with a cascade, so removing a
                    // ranked profile removes its pairs.
                    table.PrimaryKey("PK_RankedProfiles", x => x.Id);
                });

            // Row and Column are nullable here, unlike in ControllerLayoutSlots, so a slot can
            // exist without a grid position. MessageType and PhysicalType hold enum values as
            // integers.
            migrationBuilder.CreateTable(
                name: "ControllerSlots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ControllerDeviceId = table.Column<int>(type: "INTEGER", nullable: false),
                    MessageType = table.Column<int>(type: "INTEGER", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    Channel = table.Column<int>(type: "INTEGER", nullable: false),
                    MinValue = table.Column<int>(type: "INTEGER", nullable: false),
                    MaxValue = table.Column<int>(type: "INTEGER", nullable: false),
                    PhysicalType = table.Column<int>(type: "INTEGER", nullable: false),
                    Label = table.Column<string>(type: "TEXT", nullable: true),
                    Row = table.Column<int>(type: "INTEGER", nullable: true),
                    Column = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The key is Id alone. Several slots can share Number and Channel for the same
                    // device, because no unique index covers them.
                    table.PrimaryKey("PK_ControllerSlots", x => x.Id);
                    // This is created after ControllerDevices so the referenced table exists. With
                    // cascade, deleting a device deletes all of its slots.
                    table.ForeignKey(
                        name: "FK_ControllerSlots_ControllerDevices_ControllerDeviceId",
                        column: x => x.ControllerDeviceId,
                        principalTable: "ControllerDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Row, Column and SlotType are required, while SlotOffset may be null for slots that
            // carry no offset.
            migrationBuilder.CreateTable(
                name: "ControllerLayoutSlots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ControllerLayoutId = table.Column<int>(type: "INTEGER", nullable: false),
                    Row = table.Column<int>(type: "INTEGER", nullable: false),
                    Column = table.Column<int>(type: "INTEGER", nullable: false),
                    SlotOffset = table.Column<int>(type: "INTEGER", nullable: true),
                    SlotType = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // No index makes Row and Column unique within a layout, so the schema itself
                    // does not stop two slots from sharing a cell.
                    table.PrimaryKey("PK_ControllerLayoutSlots", x => x.Id);
                    // Deleting a ControllerLayouts row removes all of its layout slots.
                    table.ForeignKey(
                        name: "FK_ControllerLayoutSlots_ControllerLayouts_ControllerLayoutId",
                        column: x => x.ControllerLayoutId,
                        principalTable: "ControllerLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The table name is singular, and the index and foreign key names use that same name.
            // PluginId is nullable, so a file row can exist without belonging to any plugin.
            // LastAttemptedAt is required, while UpdatedAt stays null until it is set.
            migrationBuilder.CreateTable(
                name: "ConfigurationFile",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginId = table.Column<int>(type: "INTEGER", nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Version = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    ErrorMessage = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: true),
                    Path = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: false),
                    Content = table.Column<string>(type: "TEXT", nullable: true),
                    BackupPath = table.Column<string>(type: "TEXT", nullable: true),
                    DroppedForSpace = table.Column<int>(type: "INTEGER", nullable: false),
                    UserNotified = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastAttemptedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the key. Uniqueness per plugin and type comes from
                    // IX_ConfigurationFile_PluginId_Type, which is added later.
                    table.PrimaryKey("PK_ConfigurationFile", x => x.Id);
                    // The cascade only reaches rows whose PluginId is set. Rows with a null
                    // PluginId survive any plugin deletion.
                    table.ForeignKey(
                        name: "FK_ConfigurationFile_Plugins_PluginId",
                        column: x => x.PluginId,
                        principalTable: "Plugins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Index and UniqueId are separate columns, and only Id is the key. UniqueId (maxLength
            // 64) gets no unique index, so duplicates per plugin are not rejected by the schema.
            // DefaultValue and ValueStrings are required text.
            migrationBuilder.CreateTable(
                name: "Parameters",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Index = table.Column<int>(type: "INTEGER", nullable: false),
                    UniqueId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    PluginId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    AlternateName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Steps = table.Column<int>(type: "INTEGER", nullable: false),
                    Discrete = table.Column<bool>(type: "INTEGER", nullable: false),
                    Boolean = table.Column<bool>(type: "INTEGER", nullable: false),
                    MetaParameter = table.Column<bool>(type: "INTEGER", nullable: false),
                    Automatable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Orientation = table.Column<string>(type: "TEXT", nullable: false),
                    Unit = table.Column<string>(type: "TEXT", nullable: false),
                    DefaultValue = table.Column<string>(type: "TEXT", nullable: false),
                    ValueStrings = table.Column<string>(type: "TEXT", nullable: false),
                    Bypass = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Parameters is referenced by ParameterMappings with Restrict. A parameter
                    // that still has mappings cannot be deleted until those mappings are gone.
                    table.PrimaryKey("PK_Parameters", x => x.Id);
                    // Deleting a plugin asks SQLite to delete its parameters as well. That step is
                    // subject to the Restrict from ParameterMappings on each parameter.
                    table.ForeignKey(
                        name: "FK_Parameters_Plugins_PluginId",
                        column: x => x.PluginId,
                        principalTable: "Plugins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The Guid column is stored as TEXT. The unique index on PluginId, created later,
            // makes this table one-to-one with Plugins.
            migrationBuilder.CreateTable(
                name: "PluginSyncStatuses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginId = table.Column<int>(type: "INTEGER", nullable: false),
                    CloudPluginId = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSyncedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key is a separate Id, so the one-row-per-plugin rule rests only on
                    // IX_PluginSyncStatuses_PluginId.
                    table.PrimaryKey("PK_PluginSyncStatuses", x => x.Id);
                    // Deleting a plugin removes its sync status row with it.
                    table.ForeignKey(
                        name: "FK_PluginSyncStatuses_Plugins_PluginId",
                        column: x => x.PluginId,
                        principalTable: "Plugins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // OwnerId is a required Guid stored as TEXT, while CloudProfilePublicId may be null.
            // CloudProfileId is a required int, so a profile without a cloud counterpart still
            // needs some number there. The colour overrides are uint values, stored like the
            // plugin colours.
            migrationBuilder.CreateTable(
                name: "Profiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    PrimaryColorOverride = table.Column<uint>(type: "INTEGER", nullable: false),
                    SecondaryColorOverride = table.Column<uint>(type: "INTEGER", nullable: false),
                    IsUserProfile = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsValidated = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    OwnerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    CloudProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    CloudProfilePublicId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ProfileType = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomInstructionUsed = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Profiles is the parent of both ProfilePages and TranslatedProfiles, so it is
                    // created before them and dropped after them.
                    table.PrimaryKey("PK_Profiles", x => x.Id);
                    // Deleting a plugin deletes its profiles. That deletion in turn cascades to
                    // their pages and translated profiles.
                    table.ForeignKey(
                        name: "FK_Profiles_Plugins_PluginId",
                        column: x => x.PluginId,
                        principalTable: "Plugins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ButtonParameterUniqueId is nullable, so a row can carry only the knob id. The
            // parameter ids are plain strings with no foreign key to Parameters.
            migrationBuilder.CreateTable(
                name: "RankedParameterPairs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RankedProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    KnobParameterUniqueId = table.Column<string>(type: "TEXT", nullable: false),
                    Rank = table.Column<int>(type: "INTEGER", nullable: false),
                    ButtonParameterUniqueId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the key. IX_RankedParameterPairs_RankedProfileId_Rank, created later,
                    // allows each Rank only once per ranked profile.
                    table.PrimaryKey("PK_RankedParameterPairs", x => x.Id);
                    // Deleting a RankedProfiles row removes all of its pairs.
                    table.ForeignKey(
                        name: "FK_RankedParameterPairs_RankedProfiles_RankedProfileId",
                        column: x => x.RankedProfileId,
                        principalTable: "RankedProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PageName is required. PageIndex has no unique index, so two pages of one profile may
            // share an index as far as the schema is concerned.
            migrationBuilder.CreateTable(
                name: "ProfilePages",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    PageIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    PageName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    // ParameterMappings cascades from this key, so removing a page removes its
                    // mappings.
                    table.PrimaryKey("PK_ProfilePages", x => x.Id);
                    // Deleting a profile deletes its pages, and through them the pages' parameter
                    // mappings.
                    table.ForeignKey(
                        name: "FK_ProfilePages_Profiles_ProfileId",
                        column: x => x.ProfileId,
                        principalTable: "Profiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ControllerLayoutId is a plain integer with no foreign key to ControllerLayouts.
            // Deleting a layout leaves these rows untouched.
            migrationBuilder.CreateTable(
                name: "TranslatedProfiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    ControllerLayoutId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The pair of ProfileId and ControllerLayoutId is made unique by an index
                    // added later, giving one translation per profile and layout.
                    table.PrimaryKey("PK_TranslatedProfiles", x => x.Id);
                    // Deleting a profile removes its translated profiles, and their slots follow
                    // through the next cascade.
                    table.ForeignKey(
                        name: "FK_TranslatedProfiles_Profiles_ProfileId",
                        column: x => x.ProfileId,
                        principalTable: "Profiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Steps is a ushort stored as INTEGER, and MinValue and MaxValue are floats stored as
            // REAL. The row has two parents: the parameter it controls and the page it sits on.
            migrationBuilder.CreateTable(
                name: "ParameterMappings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParameterId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProfilePageId = table.Column<int>(type: "INTEGER", nullable: false),
                    DeviceIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    ControlType = table.Column<int>(type: "INTEGER", nullable: false),
                    ControlBehaviorType = table.Column<int>(type: "INTEGER", nullable: false),
                    Steps = table.Column<ushort>(type: "INTEGER", nullable: false),
                    MinValue = table.Column<float>(type: "REAL", nullable: false),
                    MaxValue = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Only Id is the key, so the same parameter can be mapped on several pages or
                    // several times on one page.
                    table.PrimaryKey("PK_ParameterMappings", x => x.Id);
                    // Restrict means a Parameters row cannot be deleted while any mapping points
                    // at it. The mapping, or the page that owns it, has to go first.
                    table.ForeignKey(
                        name: "FK_ParameterMappings_Parameters_ParameterId",
                        column: x => x.ParameterId,
                        principalTable: "Parameters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a page removes its mappings, and deleting a profile does the same
                    // through its pages.
                    table.ForeignKey(
                        name: "FK_ParameterMappings_ProfilePages_ProfilePageId",
                        column: x => x.ProfilePageId,
                        principalTable: "ProfilePages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ParameterId has no foreign key, so these slots are not removed when a parameter is
            // deleted. AbsoluteIndex carries no uniqueness.
            migrationBuilder.CreateTable(
                name: "TranslatedProfileSlots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TranslatedProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    AbsoluteIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    ParameterId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the key, and no index stops two slots of one translated profile from
                    // sharing an AbsoluteIndex.
                    table.PrimaryKey("PK_TranslatedProfileSlots", x => x.Id);
                    // Deleting a translated profile removes all of its slots.
                    table.ForeignKey(
                        name: "FK_TranslatedProfileSlots_TranslatedProfiles_TranslatedProfileId",
                        column: x => x.TranslatedProfileId,
                        principalTable: "TranslatedProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes come after every table has been created. This unique index allows one file
            // per plugin and Type. SQLite treats NULLs as distinct in unique indexes, so any
            // number of rows with a null PluginId may share a Type.
            migrationBuilder.CreateIndex(
                name: "IX_ConfigurationFile_PluginId_Type",
                table: "ConfigurationFile",
                columns: new[] { "PluginId", "Type" },
                unique: true);

            // This unique index enforces one ControllerDevices row per ModelId.
            migrationBuilder.CreateIndex(
                name: "IX_ControllerDevices_ModelId",
                table: "ControllerDevices",
                column: "ModelId",
                unique: true);

            // This unique index enforces one ControllerLayouts row per Rows and Columns
            // combination.
            migrationBuilder.CreateIndex(
                name: "IX_ControllerLayouts_Rows_Columns",
                table: "ControllerLayouts",
                columns: new[] { "Rows", "Columns" },
                unique: true);

            // SQLite does not index foreign key columns by itself. This index speeds up loading a
            // layout's slots and the cascade check when a layout is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_ControllerLayoutSlots_ControllerLayoutId",
                table: "ControllerLayoutSlots",
                column: "ControllerLayoutId");

            // This speeds up loading a device's slots and the cascade when a device is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_ControllerSlots_ControllerDeviceId",
                table: "ControllerSlots",
                column: "ControllerDeviceId");

            // This lets the Restrict check on deleting a parameter find its mappings without
            // scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_ParameterMappings_ParameterId",
                table: "ParameterMappings",
                column: "ParameterId");

            // This speeds up loading a page's mappings and cascading a page deletion.
            migrationBuilder.CreateIndex(
                name: "IX_ParameterMappings_ProfilePageId",
                table: "ParameterMappings",
                column: "ProfilePageId");

            // This speeds up loading a plugin's parameters and the cascade from Plugins.
            migrationBuilder.CreateIndex(
                name: "IX_Parameters_PluginId",
                table: "Parameters",
                column: "PluginId");

            // This index is not unique, so several plugins with the same Name and Format can
            // coexist.
            migrationBuilder.CreateIndex(
                name: "IX_Plugins_Name_Format",
                table: "Plugins",
                columns: new[] { "Name", "Format" });

            // This index is also not unique, so even rows matching on all four columns are
            // accepted.
            migrationBuilder.CreateIndex(
                name: "IX_Plugins_Name_Vendor_Version_Format",
                table: "Plugins",
                columns: new[] { "Name", "Vendor", "Version", "Format" });

            // This is a non-unique lookup index on the vendor-prefixed name and format.
            migrationBuilder.CreateIndex(
                name: "IX_Plugins_VendorPrefixedName_Format",
                table: "Plugins",
                columns: new[] { "VendorPrefixedName", "Format" });

            // This unique index allows at most one sync status per plugin, and a second insert for
            // the same PluginId fails.
            migrationBuilder.CreateIndex(
                name: "IX_PluginSyncStatuses_PluginId",
                table: "PluginSyncStatuses",
                column: "PluginId",
                unique: true);

            // This speeds up loading a profile's pages and the cascade from Profiles.
            migrationBuilder.CreateIndex(
                name: "IX_ProfilePages_ProfileId",
                table: "ProfilePages",
                column: "ProfileId");

            // This index is not unique, so the schema allows more than one profile with IsDefault
            // set to 1 for the same plugin.
            migrationBuilder.CreateIndex(
                name: "IX_Profiles_PluginId_IsDefault",
                table: "Profiles",
                columns: new[] { "PluginId", "IsDefault" });

            // This unique index allows each Rank once within a ranked profile. For example, ranks
            // 1, 2 and 3 can each appear once for profile 5.
            migrationBuilder.CreateIndex(
                name: "IX_RankedParameterPairs_RankedProfileId_Rank",
                table: "RankedParameterPairs",
                columns: new[] { "RankedProfileId", "Rank" },
                unique: true);

            // This unique index allows one ranked profile per PluginIdentifier.
            migrationBuilder.CreateIndex(
                name: "IX_RankedProfiles_PluginIdentifier",
                table: "RankedProfiles",
                column: "PluginIdentifier",
                unique: true);

            // This unique index allows one translation per profile and controller layout pair.
            migrationBuilder.CreateIndex(
                name: "IX_TranslatedProfiles_ProfileId_ControllerLayoutId",
                table: "TranslatedProfiles",
                columns: new[] { "ProfileId", "ControllerLayoutId" },
                unique: true);

            // This speeds up loading a translated profile's slots and the cascade when one is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_TranslatedProfileSlots_TranslatedProfileId",
                table: "TranslatedProfileSlots",
                column: "TranslatedProfileId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // With SQLite foreign keys enforced, dropping a table first deletes its rows, which
            // would cascade or hit a Restrict if children still existed. That is why referencing
            // tables are dropped before the tables they reference, and Plugins is dropped last.
            migrationBuilder.DropTable(
                name: "AuthTokens");

            migrationBuilder.DropTable(
                name: "CachedEntitlements");

            // ConfigurationFile is dropped early because it references Plugins.
            migrationBuilder.DropTable(
                name: "ConfigurationFile");

            // ControllerLayoutSlots is dropped before ControllerLayouts, which is removed further
            // down.
            migrationBuilder.DropTable(
                name: "ControllerLayoutSlots");

            // ControllerSlots is dropped before ControllerDevices for the same reason.
            migrationBuilder.DropTable(
                name: "ControllerSlots");

            migrationBuilder.DropTable(
                name: "GarrotiaGrants");

            migrationBuilder.DropTable(
                name: "NodeProfileImports");

            // ParameterMappings is dropped before both Parameters and ProfilePages. Its Restrict
            // would otherwise block the implicit delete on Parameters.
            migrationBuilder.DropTable(
                name: "ParameterMappings");

            migrationBuilder.DropTable(
                name: "PluginBackgroundImages");

            // PluginSyncStatuses goes before Plugins because it holds a foreign key to it.
            migrationBuilder.DropTable(
                name: "PluginSyncStatuses");

            // RankedParameterPairs goes before RankedProfiles, its parent.
            migrationBuilder.DropTable(
                name: "RankedParameterPairs");

            // TranslatedProfileSlots goes before TranslatedProfiles, its parent.
            migrationBuilder.DropTable(
                name: "TranslatedProfileSlots");

            // ControllerLayouts is now free of dependents, since its layout slots are gone.
            migrationBuilder.DropTable(
                name: "ControllerLayouts");

            // ControllerDevices is now free of dependents, since its slots are gone.
            migrationBuilder.DropTable(
                name: "ControllerDevices");

            // Parameters can be dropped now that no mapping references it.
            migrationBuilder.DropTable(
                name: "Parameters");

            // ProfilePages can be dropped now that its mappings are gone. It must precede
            // Profiles.
            migrationBuilder.DropTable(
                name: "ProfilePages");

            // RankedProfiles has no remaining dependents at this point.
            migrationBuilder.DropTable(
                name: "RankedProfiles");

            // TranslatedProfiles has lost its slots and must precede Profiles.
            migrationBuilder.DropTable(
                name: "TranslatedProfiles");

            // Profiles is dropped after both of its child tables and before Plugins.
            migrationBuilder.DropTable(
                name: "Profiles");

            // Plugins is dropped last, because ConfigurationFile, Parameters, PluginSyncStatuses
            // and Profiles all referenced it and are gone by now.
            migrationBuilder.DropTable(
                name: "Plugins");
        }
    }
}
