/*
 * Draws a rune as a chain of stretched sprites, one for each consecutive pair of child points
 * under pointsContainer. In the editor outside play mode, it recreates the generated trace sprites
 * whenever the point count changes and repositions them every frame. In play it only collects the
 * existing points and traces, generated then custom, and tints them with runeColor; ChangeColor
 * relies on that same order.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RuneTracer: MonoBehaviour
{
	public Transform[] tracePoints;
	public GameObject runeRenderer;
	public Transform tracesContainer;
	public Transform customTracesContainer;
	public Transform pointsContainer;
	public GameObject[] traces;
	public Color runeColor;
	
	void Awake()
	{
		if(Application.isEditor && !Application.isPlaying) {

			RebuildMeshes();
			for(int i = 0; i < tracePoints.Length - 1; i++) {
				CalculateTransform(traces[i].transform, tracePoints[i].localPosition, tracePoints[i + 1].localPosition);
			}
		}
	}

	// Use this for initialization
	void Start()
	{
		if(!Application.isEditor || Application.isPlaying) {
			tracePoints = new Transform[pointsContainer.childCount];
			int i = 0;
			foreach(Transform child in pointsContainer) {
				tracePoints[i] = child;
				i++;
			}
			traces = new GameObject[tracesContainer.childCount + customTracesContainer.childCount];
			i = 0;
			
			foreach(Transform child in tracesContainer) {
				traces[i] = child.gameObject;
				traces[i].GetComponent<SpriteRenderer>().color = runeColor;

				i++;
			}
			foreach(Transform child in customTracesContainer) {
				traces[i] = child.gameObject;
				traces[i].GetComponent<SpriteRenderer>().color = runeColor;
				i++;
			}
			
		}
	}
	
	void RebuildMeshes()
	{
		// Loops backwards because destroying a child shifts the indices of the children after it.
		for(int i = tracesContainer.childCount - 1; i >= 0; i--) {
			DestroyImmediate(tracesContainer.GetChild(i).gameObject);
		}
		
		tracePoints = new Transform[pointsContainer.childCount];
		int index = 0;
		foreach(Transform child in pointsContainer) {
			tracePoints[index] = child;
			index++;
		}
		
		// Leaves room for custom traces after the generated ones, but only the first
		// points-minus-one slots are filled here; for example, 4 points and 2 custom traces give 5
		// slots, 3 of them instantiated.
		traces = new GameObject[tracePoints.Length - 1 + customTracesContainer.childCount];
		for(int i = 0; i < tracePoints.Length - 1; i++) {
			
			traces[i] = Instantiate(runeRenderer);
		}		
		
	}
	
	void CalculateTransform(Transform traceTransform, Vector3 point1, Vector3 point2)
	{
		traceTransform.transform.parent = tracesContainer;
		// Don't render rune on back plane
		if(point2.z - point1.z != 0f) {
			traceTransform.GetComponent<SpriteRenderer>().enabled = false;
			return;
		}
		traceTransform.GetComponent<SpriteRenderer>().enabled = true;

		if(point2.z > 0f) {
			traceTransform.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
		}
		
		// Centres the sprite between the points, turns its x axis along the segment and sets its
		// width to the segment length. For example, points (0,0,0) and (3,4,0) give a centre of
		// (1.5,2,0) and a width of 5, while the height stays 32.
		traceTransform.transform.localPosition = Vector3.Lerp(point1, point2, 0.5f);
		traceTransform.transform.rotation = Quaternion.FromToRotation(Vector3.right, point2 - point1);
		traceTransform.GetComponent<SpriteRenderer>().size = new Vector2(Vector3.Distance(point1, point2), 32f);
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Application.isEditor && !Application.isPlaying) {
			if(pointsContainer.transform.childCount != tracePoints.Length)
				RebuildMeshes();
			
			for(int i = 0; i < tracePoints.Length - 1; i++) {
				CalculateTransform(traces[i].transform, tracePoints[i].localPosition, tracePoints[i + 1].localPosition);
			}
		}
	}
	
	public void ChangeColor(Color color)
	{
		runeColor = color;
		for(int i = 0; i < tracePoints.Length - 1 + customTracesContainer.childCount; i++) {
			if(traces[i] == null || traces[i].GetComponent<SpriteRenderer>() == null)
				continue;
			
			traces[i].GetComponent<SpriteRenderer>().color = runeColor;
		}
	}
}
