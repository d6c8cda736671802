/*
 * Keeps the Tapjoy currency balance refreshed by polling. It asks for the balance on Start and
 * after each completed video, and retries failed requests with a doubling delay. When a successful
 * reply shows the same balance as last time, it asks again after a delay that triples each time,
 * and stops once that delay passes MaxRequeryDelay. Scheduled calls are tracked by receipts from
 * ThreadingUtil.RunLater so they can be cancelled, and the event subscriptions made in Start are
 * removed in OnDestroy.
 */
using UnityEngine;



using TapjoyUnity;
using Rebar.Util;

public class CSTapjoyCallbackHandler : MonoBehaviour
{
				/// <summary>
				/// The delay is doubled before each retry, so the first retry is scheduled with a
				/// delay of 2.
				/// </summary>
				private int retryCooldown = 1;
				private object retryReceipt;
				/// <summary>
				/// Holds the last balance seen. It starts at 0, so a first reply of 0 counts as
				/// unchanged and triggers a requery.
				/// </summary>
				private int lastTapPoints;
				
				private int requeryDelay = 1;
                private int MaxRequeryDelay = 120;
				private object requeryReceipt;
				
				void Start()
				{
								Tapjoy.OnVideoComplete += StartGetTapPoints;
								Tapjoy.OnGetCurrencyBalanceResponse += GetTapPointsSucceeded;
								Tapjoy.OnGetCurrencyBalanceResponseFailure += RetryGetTapPoints;
								
								Tapjoy.GetCurrencyBalance();
				}
				
				void OnDestroy()
				{
								Tapjoy.OnVideoComplete -= StartGetTapPoints;
								Tapjoy.OnGetCurrencyBalanceResponse -= GetTapPointsSucceeded;
								Tapjoy.OnGetCurrencyBalanceResponseFailure -= RetryGetTapPoints;
								
								StopRetryingGetTapPoints();
				}
				
				/// <summary>
				/// A completed video restarts polling from scratch: any pending retry and requery
				/// are cancelled and the requery delay goes back to 1 before the new request.
				/// </summary>
				void StartGetTapPoints()
				{
								StopRetryingGetTapPoints();
								StopRequeryingTapPoints();
								requeryDelay = 1;
								
								Tapjoy.GetCurrencyBalance();
				}
				
				void GetTapPointsSucceeded(string currencyName, int tapPoints)
				{
								retryCooldown = 1;
								if(tapPoints != lastTapPoints)
								{
												lastTapPoints = tapPoints;
												requeryReceipt = null;
								}
								else
								{
												// With identical replies, the delays run 3, 9, 27,
												// 81, then 243. Since 243 exceeds 120, requerying
												// stops until the next video completion resets the
												// delay.
												requeryDelay *= 3;                        
                                                if (requeryDelay <= MaxRequeryDelay)
                                                {
                                                    requeryReceipt = ThreadingUtil.Instance.RunLater( delegate
                                                                                                    {
                                                                                                                    Tapjoy.GetCurrencyBalance();
                                                                                                    },requeryDelay);
                                                }
                                                else
                                                {
                                                    requeryReceipt = null;
                                                }
        }
    }

    void RetryGetTapPoints(string error) 
				{ 
								// The delay doubles only while doing so cannot overflow int, so
								// after many failures it holds at 2^30.
								if(retryCooldown <= int.MaxValue / 2)
												retryCooldown *= 2;
								else if(retryCooldown < 1)
												retryCooldown = 1;
								
								retryReceipt = ThreadingUtil.Instance.RunLater( delegate
												{
								    Tapjoy.GetCurrencyBalance();
												},retryCooldown);
				}
				
				/// <summary>
				/// Cancelling a pending retry also halves the cooldown, undoing one doubling. When
				/// nothing is pending, the cooldown is left as it is.
				/// </summary>
				void StopRetryingGetTapPoints()
				{
								if(retryReceipt != null)
								{
												ThreadingUtil.Instance.CancelRunLater(retryReceipt);
												retryReceipt = null;
												if(retryCooldown > 1)
																retryCooldown /= 2;
									}
				}
				
				void StopRequeryingTapPoints()
				{
								if(requeryReceipt != null)
								{
												ThreadingUtil.Instance.CancelRunLater(requeryReceipt);
												requeryReceipt = null;
								}
				}
}
