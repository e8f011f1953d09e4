/*
 * Each frame, walks every IRenderableObject found under the characters container and updates only
 * those that report themselves as rendered. It can also show or hide the whole container and give
 * a rotation for a travel direction. The child list is gathered once, so characters added to the
 * container later are not updated.
 */
using Game;
using UnityEngine;

public class CharactersController : MonoBehaviour
{
    public static CharactersController instance;

    [Header("References")]
    public Transform charactesContainer;

    private IRenderableObject[] _renderableCharacters;
    private Vector3 lastRotation;
    private int charactersCount;

    private bool inited;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // The inited guard makes the child search and count run once. Before Init, charactersCount
        // is 0, so Update's loop simply does nothing.
        if (inited)
            return;

        _renderableCharacters = charactesContainer.GetComponentsInChildren<IRenderableObject>();
        charactersCount = _renderableCharacters.Length;

        inited = true;
    }

    private void Update()
    {
        UpdateRenderableObjects();
    }

    private void UpdateRenderableObjects()
    {
        for (int i = 0; i < charactersCount; i++)
        {
            if (_renderableCharacters[i].IsObjectRendered())
            {
                _renderableCharacters[i].UpdateRenderableObject();
            }
        }
    }

    public Vector3 GetRotationForDirection(Direction newDirection)
    {
        Vector3 newRotation = new Vector3();

        // East or west gives lastRotation with Y set to 90; any other direction returns a zero
        // vector.
        if (newDirection == Direction.E || newDirection == Direction.W)
        {
            newRotation = (lastRotation.SetY(90));
        }

        return newRotation;
    }

    public void EnableCharacters()
    {
        charactesContainer.gameObject.SetActive(true);
    }

    public void DisableCharacters()
    {
        charactesContainer.gameObject.SetActive(false);
    }
}
