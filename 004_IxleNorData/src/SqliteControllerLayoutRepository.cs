/*
 * Stores controller layouts and their slots, looked up by the pair of Rows and Columns. Both
 * methods use one injected context, so entities it tracks outlive a single call.
 */
namespace IxleNor.Data;

using Microsoft.EntityFrameworkCore;

using IxleNor.Core.Controllers;

public class SqliteControllerLayoutRepository : IControllerLayoutRepository
{
    private readonly IxleNorDbContext db;

    public SqliteControllerLayoutRepository(IxleNorDbContext db)
    {
        this.db = db;
    }

    public async Task<ControllerLayout?> GetByGridAsync(int rows, int columns)
    {
        return await this.db.ControllerLayouts
            .Include(l => l.Slots)
            .AsNoTracking()
            .FirstOrDefaultAsync(l => l.Rows == rows && l.Columns == columns);
    }

    public async Task<ControllerLayout> SaveAsync(ControllerLayout layout)
    {
        var existing = await this.db.ControllerLayouts
            .Include(l => l.Slots)
            .FirstOrDefaultAsync(l => l.Rows == layout.Rows && l.Columns == layout.Columns);
        if (existing == null)
        {
            layout.CreatedAt = DateTime.UtcNow;
            layout.UpdatedAt = DateTime.UtcNow;
            this.db.ControllerLayouts.Add(layout);
        }
        else if (existing == layout)
        {
            // The layout passed in is the one this context tracks, so its slots are saved as
            // they stand rather than replaced by themselves.
            existing.UpdatedAt = DateTime.UtcNow;
        }
        else
        {
            // This branch handles any layout that isn't the tracked instance, including one read
            // through GetByGridAsync, which is untracked. Its slots are replaced: the old rows are
            // deleted, and the incoming slots get Id 0 and point at the stored layout so they
            // insert as new rows.
            existing.UpdatedAt = DateTime.UtcNow;
            this.db.ControllerLayoutSlots.RemoveRange(existing.Slots);
            existing.Slots.Clear();
            foreach (var slot in layout.Slots)
            {
                slot.Id = 0;
                slot.ControllerLayoutId = existing.Id;
                existing.Slots.Add(slot);
            }

            // Returning the tracked entity gives the caller the stored Id.
            layout = existing;
        }

        await this.db.SaveChangesAsync();
        return layout;
    }
}
