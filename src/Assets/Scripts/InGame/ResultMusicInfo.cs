/*
 * Fills the result panel with the bundle's album art, title and artist, shows the equip mark when
 * the closet reports equip mode for the selected sheet's mode, and turns on exactly one mode
 * panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> 결과창에 곡 정보 설정하는 오브젝트 </summary>
public class ResultMusicInfo : MonoBehaviour
{
    [SerializeField] private GameObject panel = null;
    [SerializeField] private Image albumImage = null;
    [SerializeField] private Image equipMarkImage = null;
    [SerializeField] private TMP_Text titleText = null;
    [SerializeField] private TMP_Text artistText = null;
    [SerializeField] private GameObject[] modePanels;

    private void Start()
    {
        panel.SetActive(false);
    }

    public void Setup(MusicBundle bundle)
    {
        albumImage.sprite = bundle.album;
        titleText.text = bundle.info.title;
        artistText.text = bundle.info.artist;
        equipMarkImage.gameObject.SetActive(BundlePackage.closet.IsEquipMode(User.Instance.selectedBundle.sheet.mode));
        panel.SetActive(true);

        // Plus-mode panels follow all the normal ones, so the index is offset by MODE.Count. For
        // example, mode value 1 in plus mode selects panel 1 + MODE.Count, and every other panel
        // is turned off.
        int index = (int)bundle.sheet.mode + (BundlePackage.closet.gameMode == GAMEMODE.PLUS ? (int)MODE.Count : 0);

        for (int i = 0; i < modePanels.Length; i++)
            modePanels[i].SetActive(i == index);
    }
}
