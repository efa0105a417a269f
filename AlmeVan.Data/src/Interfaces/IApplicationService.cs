namespace AlmeVan.Data.Interfaces;

/// <summary>Runs the program's shutdown.</summary>
public interface IApplicationService
{
    Task ShutDownAsync();
}
