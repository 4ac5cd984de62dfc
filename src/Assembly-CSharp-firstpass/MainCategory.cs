using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 메인 화면 상단의 각 카테고리를 담당하는 클래스
/// </summary>
public class MainCategory : MonoBehaviour
{
    [SerializeField]
    private TMP_Text categoryText;
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private GameObject lockImage;

    public bool isLocked { get; private set; }

    public void Setup(string categoryName)
    {
        this.categoryText.text = categoryName;
    }

    /// <summary>
    /// 토글로 인해 이 카테고리가 선택 되었을 때
    /// MainManager로 부터 호출됨
    /// </summary>
    public void OnSelectCategory()
    {
        // Setting isOn raises the toggle's onValueChanged only when the value actually changes.
        toggle.isOn = true;
    }

    public void SwitchLock(bool isLocked)
    {
        // The flag and the lock image are always set together, so isLocked matches what is shown.
        this.isLocked = isLocked;
        lockImage.SetActive(isLocked);
    }
}
