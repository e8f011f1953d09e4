/*
 * Unity component that keeps a private RandomList of car types.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class TestGameController : MonoBehaviour
{
    RandomList<CarController.CarType> _randomizedCarsTypes;
}
