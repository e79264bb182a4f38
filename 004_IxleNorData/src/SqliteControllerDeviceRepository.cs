/*
 * Stores controller devices and their slots in the database, looked up by ModelId. Every method
 * creates its own context from the factory and disposes it before returning, so no entity stays
 * tracked between calls. Reads include the slots and come back untracked, while SaveAsync either
 * inserts a new device or overwrites the stored one and replaces all of its slots.
 */
namespace IxleNor.Data;

using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Controllers;

public class SqliteControllerDeviceRepository : IControllerDeviceRepository
{
    private readonly IDbContextFactory<IxleNorDbContext> factory;

    public SqliteControllerDeviceRepository(IDbContextFactory<IxleNorDbContext> factory)
    {
        this.factory = factory;
    }

    public async Task<ControllerDevice?> GetByModelIdAsync(string modelId)
    {
        await using IxleNorDbContext db = await this.factory.CreateDbContextAsync();
        return await db.ControllerDevices
            .Include(d => d.Slots)
            .AsNoTracking()
            .FirstOrDefaultAsync(d => d.ModelId == modelId);
    }

    public async Task<IReadOnlyList<ControllerDevice>> GetAllAsync()
    {
        await using IxleNorDbContext db = await this.factory.CreateDbContextAsync();
        return await db.ControllerDevices
            .Include(d => d.Slots)
            .AsNoTracking()
            .OrderBy(d => d.Name)
            .ToListAsync();
    }

    public async Task DeleteAsync(string modelId)
    {
        await using IxleNorDbContext db = await this.factory.CreateDbContextAsync();
        var device = await db.ControllerDevices.FirstOrDefaultAsync(d => d.ModelId == modelId);
        if (device != null)
        {
            db.ControllerDevices.Remove(device);
            await db.SaveChangesAsync();
        }
    }

    public async Task<ControllerDevice> SaveAsync(ControllerDevice device)
    {
        await using IxleNorDbContext db = await this.factory.CreateDbContextAsync();
        var existing = await db.ControllerDevices
            .Include(d => d.Slots)
            .FirstOrDefaultAsync(d => d.ModelId == device.ModelId);
        if (existing == null)
        {
            device.CreatedAt = DateTime.UtcNow;
            device.UpdatedAt = DateTime.UtcNow;
            db.ControllerDevices.Add(device);
        }
        else
        {
            existing.Name = device.Name;
            existing.MidiPortName = device.MidiPortName;
            existing.Manufacturer = device.Manufacturer;
            existing.LayoutRows = device.LayoutRows;
            existing.LayoutColumns = device.LayoutColumns;
            existing.UpdatedAt = DateTime.UtcNow;
            // Slots are replaced as a whole rather than matched: the old rows are deleted and
            // every incoming slot is inserted again, so saving with an empty slot list leaves the
            // device with none.
            db.ControllerSlots.RemoveRange(existing.Slots);
            existing.Slots.Clear();
            foreach (var slot in device.Slots)
            {
                // Resetting Id to 0 makes EF insert each slot as a new row, even one read earlier
                // with its old key. The caller's slot objects are changed in place.
                slot.Id = 0;
                slot.ControllerDeviceId = existing.Id;
                existing.Slots.Add(slot);
            }

            // The device returned is the tracked stored entity, so its Id and CreatedAt come from
            // the database, not from the argument.
            device = existing;
        }

        await db.SaveChangesAsync();
        return device;
    }
}
