/*
 * Shows the name and description of whichever rank toggle is active in a toggle group, using a
 * serialized list that pairs each toggle with its texts. Listeners are added in Start and removed
 * in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SubscriberRankModule : MonoBehaviour
{
    [SerializeField]
    List<SubscriberRankInfo> ranks;

    [System.Serializable]
    public struct SubscriberRankInfo
    {
        public Toggle toggle;
        public string rankName;
        public string rankDescription;
    }

    [SerializeField]
    ToggleGroup toggleGroup;

    [SerializeField]
    Text rankNameField;

    [SerializeField]
    Text rankDescriptionField;

    void Start()
    {
        ranks.ForEach(x => {

            if(x.toggle != null)
                x.toggle.onValueChanged.AddListener((bool value) => {
                    // The value argument is ignored, because OnToggle reads the active toggle from
                    // the group instead.
                    OnToggle(value);
                });

        });
    }

    private void OnDestroy()
    {
        ranks.ForEach(x => {
            if (x.toggle != null)
                x.toggle.onValueChanged.RemoveAllListeners();
        });
    }

    public void OnToggle(bool value)
    {
        Toggle selectedToggle = toggleGroup.ActiveToggles().FirstOrDefault();
        // When no toggle is active, both fields keep their last text.
        if (selectedToggle != null)
        {
            ranks.ForEach(x => {

                if (x.toggle == selectedToggle)
                {
                    rankNameField.text = x.rankName;
                    rankDescriptionField.text = x.rankDescription;
                }

            });
        }
    }
}
