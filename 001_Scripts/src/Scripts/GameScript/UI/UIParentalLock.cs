/*
 * Shows a question built from three random digits and accepts them in order on the number buttons;
 * a wrong press reshuffles and starts over. After three correct presses the screen hides and
 * either shows UIUserCenter, for ePLK_UserCenter, or runs the action given to Unlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    public class UIParentalLock : SGUIBase<UIParentalLock>
    {
        UIParentalLockComponent mComponent = null;

        /// <summary>
        /// A permutation of 0 to 9; the first three entries are the expected answer, and numIndex
        /// counts how many are already matched.
        /// </summary>
        int[] randomNumbers = new int[10];
        int numIndex = 0;
        int selectedIndex = 0;

        Color colorNumberNormal = Color.white;
        Color colorNumberSelect = new Color(174.0f / 255.0f, 238.0f / 255.0f, 1, 1);

        EParentalLockKind mKind;
        UnityEngine.Events.UnityAction mCorrectAction = null;

        protected override void InitComponent()
        {
            mComponent = gameObject.GetComponent<UIParentalLockComponent>();
            SetCallback(mComponent.ButtonBack, OnClose);

            for (int i = 0; i < mComponent.ButtonNumbers.Length; i++)
            {
                // Copy of the loop variable, so each lambda keeps its own button index.
                int index = i;
                mComponent.ButtonNumbers[i].onClick.AddListener(() => { OnNumber(index); });
            }

            randomLock();
        }

        protected override void OnShow()
        {
            if (!SGRest.Visible)
            {
                UISingleton<SGUINotification>.Get.ShowUINotification();
            }
            StartCoroutine(waitParentalLock());
        }

        IEnumerator waitParentalLock()
        {
            yield return new WaitForSeconds(0.4f);
            UISingleton<SGResourceMgr>.Get.LoadUI("UIUserCenter", null);
        }

        void randomLock()
        {
            numIndex = 0;
            for (int i = 0; i < randomNumbers.Length; i++)
            {
                randomNumbers[i] = i;
            }

            // Needs at least ten ButtonNumbers; every button is re-enabled and recolored, which
            // clears earlier selections.
            for (int i = 0; i < randomNumbers.Length; i++)
            {
                int value = randomNumbers[i];
                // Swaps each slot with a random one, so the array stays a permutation and the
                // three answer digits never repeat.
                int randomIndex = UnityEngine.Random.Range(0, randomNumbers.Length);
                randomNumbers[i] = randomNumbers[randomIndex];
                randomNumbers[randomIndex] = value;
                mComponent.ButtonNumbers[i].enabled = true;
                SetButtonColor(mComponent.ButtonNumbers[i], colorNumberNormal);
            }

            mComponent.TextQuestion.text = string.Format("{0}, {1} {3} {2}", SGTextConst.S(2120 + randomNumbers[0]), SGTextConst.S(2120 + randomNumbers[1]), SGTextConst.S(2120 + randomNumbers[2]), SGTextConst.S(2113));
        }

        IEnumerator waitCheckResult(int index)
        {
            yield return new WaitForSeconds(0.2f);

            // Example: with entries 7, 2, 5 first, pressing 7 then 2 then 5 passes; pressing any
            // other digit at any step reshuffles and resets progress.
            if (randomNumbers[numIndex] == index)
            {
                numIndex++;
                if (numIndex >= 3)
                {
                    Visible = false;
                    if (mKind == EParentalLockKind.ePLK_UserCenter)
                    {
                        UIUserCenter.Visible = true;
                    }
                    else
                    {
                        if (mCorrectAction != null)
                        {
                            mCorrectAction();
                        }
                    }
                }
                
            }
            else
            {
                randomLock();
            }
        }

        public void Unlock(EParentalLockKind kind, UnityEngine.Events.UnityAction correctAction)
        {
            // Stored before Visible = true, which builds the screen on first use.
            mKind = kind;
            mCorrectAction = correctAction;
            Visible = true;
        }


        public void OnClose()
        {
            Visible = false;

            // Mirrors OnShow: the notification is hidden only when SGRest is not visible.
            if (!SGRest.Visible)
            {
                UISingleton<SGUINotification>.Get.HideUINotification();
            }
        }

        public void DoBack()
        {
            // Repeated back presses within 0.2 seconds schedule only one close.
            if (!IsInvoking("OnClose"))
                Invoke("OnClose", 0.2f);
        }

        public void OnNumber(int index)
        {
            selectedIndex = index;
            // A correctly pressed button stays disabled until the next reshuffle re-enables it.
            mComponent.ButtonNumbers[index].enabled = false;
            SetButtonColor(mComponent.ButtonNumbers[index], colorNumberSelect);
            StartCoroutine(waitCheckResult(index));
        }
    }
}
