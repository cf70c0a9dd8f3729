/*
 * Builds a scrolling FAQ from localized strings. It reads numbered header and message keys until
 * one lacks text, then lays entries out bottom-up from the lower edge of the masked area, each
 * message under its header, with a title on top. Header and title text is drawn twice with a small
 * x offset. The templates are then hidden and the scroll's page count is derived from the final
 * stacked height. It also shows build version and user id, and Buy opens the support mail link.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIWndFAQ : GUIWindow
{
	const string HEADER_PREFIX = "faq_header_";
	const string MESSAGE_PREFIX = "faq_message_";
    const float captionSize = 0.1f;

    public Scroll scroll;

    public tk2dTextMesh headerInstance;
    public tk2dTextMesh messageInstance;
    public tk2dTextMesh lbl_uidVersion;

    List<string> headers;
    List<string> messages;

    protected override void Start()
    {
        base.Start();

        bool hasEntry = true;
        headers = new List<string>();
        messages = new List<string>();

        for (int i = 0; hasEntry; )
        {
            string header = Localize.Text(HEADER_PREFIX + i);
            string message = Localize.Text(MESSAGE_PREFIX + i);
	        
            // Stops at the first index where either text equals its own key, which is treated here
            // as untranslated. Entries after such a gap are never read.
            hasEntry = (header != (HEADER_PREFIX + i) && message != MESSAGE_PREFIX + i);
            if (hasEntry)
            {
                headers.Add(header);
                messages.Add(message);
                i++;
            }
        }

	    // Layout starts at the bottom of the scroll's fit object: curYPos begins at minus half its
	    // height and grows upward.
	    Bounds bs = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds;

	    float offset = bs.size.y / 2.0f;
	    float curYPos = -offset;

	    // Iterating from the last entry puts the first entry at the top, since each step stacks
	    // above the previous one.
	    for (int i = headers.Count - 1; i >= 0; i--) {

		    tk2dTextMesh messageLabel =
			    GameObject.Instantiate(messageInstance.gameObject)
				    .GetComponent<tk2dTextMesh>();

		    messageLabel.transform.parent = messageInstance.transform.parent;

		    Utilities.setText(messageLabel, messages[i]);

		    messageLabel.transform.localPosition = new Vector3(
				    messageInstance.transform.localPosition.x,
				    curYPos,
				    -0.1f
			    );

		    curYPos += messageLabel.GetComponent<Renderer>().bounds.size.y;
			
		    tk2dTextMesh headerLabel =
			    GameObject.Instantiate(headerInstance.gameObject)
				    .GetComponent<tk2dTextMesh>();

		    headerLabel.transform.parent =
			    headerInstance.transform.parent;

		    Utilities.setText(headerLabel, headers[i]);

		    headerLabel.transform.localPosition = new Vector3(
				    headerInstance.transform.localPosition.x,
				    curYPos,
				    -0.1f
			    );

		    tk2dTextMesh headerOutline =
			    GameObject.Instantiate(headerInstance.gameObject)
				    .GetComponent<tk2dTextMesh>();

		    headerOutline.transform.parent =
			    headerInstance.transform.parent;

		    Utilities.setText(headerOutline, headers[i]);

		    // A second copy shifted 0.003 to the right doubles the header text.
		    headerOutline.transform.localPosition = new Vector3(
				    headerInstance.transform.localPosition.x + 0.003f,
				    curYPos,
				    -0.1f
			    );
		    
		    curYPos += headerLabel.GetComponent<Renderer>().bounds.size.y;

		    // Entries are separated by a 0.05 gap; no gap is added above the first entry, which
		    // sits directly under the title area.
		    if (i > 0) {
			    curYPos += 0.05f;
		    }
	    }

        curYPos += captionSize;

        tk2dTextMesh FAQTitle =
            GameObject.Instantiate(headerInstance.gameObject)
                .GetComponent<tk2dTextMesh>();
        FAQTitle.transform.parent = headerInstance.transform.parent;
        Utilities.setText(FAQTitle, Localize.Text("FAQ"));
        FAQTitle.transform.localPosition = new Vector3(
                headerInstance.transform.localPosition.x,
                curYPos,
                -0.1f);

        tk2dTextMesh FAQTitleBack =
            GameObject.Instantiate(headerInstance.gameObject)
                .GetComponent<tk2dTextMesh>();
        FAQTitleBack.transform.parent = headerInstance.transform.parent;
        Utilities.setText(FAQTitleBack, Localize.Text("FAQ"));
        FAQTitleBack.transform.localPosition = new Vector3(
                headerInstance.transform.localPosition.x + 0.003f,
                curYPos,
                -0.1f);

        headerInstance.gameObject.SetActive(false);
        messageInstance.gameObject.SetActive(false);

        scroll.height = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.y / SceneControl.texelSize;
        scroll.pageSize = 10; 
        // Total height is the content height plus the bottom offset and another captionSize,
        // converted to texels, divided by the page size of 10, and rounded up.
        scroll.pagesCount = Mathf.CeilToInt((curYPos + offset + captionSize) / scroll.pageSize / SceneControl.texelSize);

        scroll.Commit();

        Utilities.setText( lbl_uidVersion, string.Format( "v:{0} ID:{1}", GameInfo.AppBuildVersion, GameInfo.UserId ) );
    }

    public void Buy()
    {
        Core.OpenURL(GameInfo.SupportEmailURL, 0.3f);
    }
}
