/// <summary>
/// Интерфейс для компонентов, которые имеют инициализацию и обновление 
/// </summary>
public interface IUpdatableComponent
{
    void InitComponent();
    void UpdateComponent();
}
