// The shop panel of scene 1 and the lottery panel of scene 2 as the scenes hold them: the objects
// carrying ShopController (tagged "StoreUI", saved hidden, its Inspector references set) and
// LotteryController (tagged "LotteryUI", saved hidden). Everything under them is placeholder scene content.
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.UI;

public static class StorePanels
{
    public static void BuildShop()
    {
        GameObject store = GameObject.Find("Canvas UI/Store UI");
        store.tag = "StoreUI";
        store.SetActive(false);
        CanvasGroupUtils.HideCanvasGroup(store.GetComponent<CanvasGroup>());
        ShopController shop = store.AddComponent<ShopController>();
        shop.ShipNameBackgroundImage = Child<Image>(store, "Arrow/NanePlate");
        shop.PrestigeGroup = Child<CanvasGroup>(store, "Arrow/NanePlate/Prestige Group");
        shop.ShipStageText = Child<Text>(store, "Arrow/NanePlate/Prestige Group/Ship Stage Text");
        shop.BuyButton = Child<CanvasGroup>(store, "Buy Button");
        shop.PriceText = Child<Text>(store, "Buy Button/Price Text");
        shop.ActivateButton = Child<CanvasGroup>(store, "Activate Button");
        store.SetActive(true);
    }

    /// <summary>Under scene 2's "Canvas UI"; call once the canvas is active. The 3D "Lottery" root
    /// (prize boxes and prize) is one object, found by tag (PostGameController) and by path (LotteryController).</summary>
    public static void BuildLottery(GameObject canvas)
    {
        GameObject.FindGameObjectWithTag("Lottery");
        GameObject lottery = new GameObject("Lottery UI");
        lottery.tag = "LotteryUI";
        lottery.transform.SetParent(canvas.transform, false);
        // The retry group holds its own retry button beside the play button.
        GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Retry Buttons/Retry Button").GetComponent<Button>();
        lottery.SetActive(false);
        CanvasGroupUtils.HideCanvasGroup(lottery.AddComponent<CanvasGroup>());
        lottery.AddComponent<LotteryController>();
        lottery.SetActive(true);
    }

    private static T Child<T>(GameObject parent, string path)
    {
        return parent.transform.Find(path).gameObject.GetComponent<T>();
    }
}
