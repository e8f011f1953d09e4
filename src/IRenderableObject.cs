/// <summary>
/// Интерфейс для обновления состояния объекта, в видимой зоне камеры
/// </summary>
public interface IRenderableObject
{
    bool IsObjectRendered();

    void UpdateRenderableObject();
}
