/*
 * contracts for storing controller devices by model id and layouts by grid size, for translating a
 * profile onto a layout, and for caching that translation keyed by profile id and layout id.
 */
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Controllers;

public interface IControllerDeviceRepository
{
    Task<ControllerDevice?> GetByModelIdAsync(string modelId);

    Task<IReadOnlyList<ControllerDevice>> GetAllAsync();

    Task<ControllerDevice> SaveAsync(ControllerDevice device);

    Task DeleteAsync(string modelId);
}

public interface IControllerLayoutRepository
{
    Task<ControllerLayout?> GetByGridAsync(int rows, int columns);

    Task<ControllerLayout> SaveAsync(ControllerLayout layout);
}

public interface IProfileTranslationStrategy
{
    TranslatedProfile Translate(Profile profile, ControllerLayout layout);
}

public interface ITranslatedProfileRepository
{
    Task<TranslatedProfile?> GetAsync(int profileId, int controllerLayoutId);

    Task<TranslatedProfile> SaveAsync(TranslatedProfile translation);
}
