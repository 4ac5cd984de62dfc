using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 목록에서 현재 위치를 보여주는 슬라이더
/// </summary>
public class CustomSlider : MonoBehaviour
{
    [SerializeField] private Slider slider = null;

    public void MoveSlider(int index, int count)
    {
        // Maps index onto 0..1; index 2 of 5 gives 0.5. A count of 0 or 1 gives 0 instead of
        // dividing by zero.
        slider.value = count > 1 ? (float)index / (count - 1) : 0f;
    }
}
