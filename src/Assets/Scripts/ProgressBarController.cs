/*
 * Builds a row of page markers along a progress line and fills a bar up to the current page. Init
 * must run before UpdateProgress, because it creates the marker list that UpdateProgress indexes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarController : MonoBehaviour
{
    RectTransform rect;
    GameObject progressPoint;
    List<GameObject> progressPointList = new List<GameObject>();

    public Color completeColor;
    public RectTransform completedProgress, progressLine;
    public Image finalProgressPoint;

    void Start(){

    }

    public void Init(int numPages){
        gameObject.SetActive(true);

        progressPoint = Resources.Load<GameObject>("Progress Point");

        completedProgress.GetComponent<Image>().color = completeColor;

        for (int i = 0; i < numPages; i++){
            GameObject newProgressPoint = Instantiate(progressPoint, progressLine);
            progressPointList.Add(newProgressPoint);

            // Markers are spaced evenly by page and offset by 0.05 of a slot: with 4 pages on a
            // 400-wide line they sit at 5, 105, 205 and 305.
            newProgressPoint.transform.localPosition = new Vector3((i+0.05f) / numPages * progressLine.rect.width, 0, 0);
        }
        UpdateProgress(0);
    }

    public void UpdateProgress(int currentPage){
        // currentPage must be below the page count given to Init; the bar's width becomes that
        // marker's x position, and all earlier markers are recoloured as complete.
        completedProgress.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progressPointList[currentPage].transform.localPosition.x);

        for(int i = 0; i < currentPage; i++){
            progressPointList[i].GetComponent<Image>().color = completeColor;
        }
    }
}
