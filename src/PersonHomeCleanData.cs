/*
 * Lists the files in the app's persistent Model folder as selectable rows in an NGUI scroll grid,
 * and lets the user re-sort, check and delete them. Opening the panel reads the folder, sorts the
 * files by the current Sort value and keeps that array as a snapshot. It then resets the scroll
 * position and shows the first page; each finished drag can add the next page. Each row is named
 * with its file's full path, and deletion later resolves the file through that name. A running
 * count of checked rows is kept in step with the delete button label by the toggle, choose-all and
 * delete handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PersonHomeCleanData : MonoBehaviour
{

    /// <summary>
    /// Defaults to Size, the enum's first member, until the popup picks another order; it is read
    /// only when the panel is opened.
    /// </summary>
    private Sort _currentSort;

    public GameObject _cleanDataPanelObj;
    public GameObject _cleanDataGridObj;
    public GameObject _btnDeleteObj;
    /// <summary>
    /// Number of rows currently checked, shown on the delete button; reset to 0 whenever the panel
    /// opens or a delete runs.
    /// </summary>
    private int _deleteModelAssetCount;
    public GameObject _btnChooseAllObj;
    /// <summary>
    /// Chooses which branch the choose-all button runs next; flipped on every press and cleared on
    /// open.
    /// </summary>
    private bool _isChooseAll;

    private string _modelAssetPath;


    /// <summary>
    /// Page size: the number of files getInfo tries to turn into rows per call.
    /// </summary>
    public int _scrollViewControlPerNum;
    /// <summary>
    /// Index into the snapshot of the first file of the next page; getInfo advances it by the page
    /// size even when fewer rows were made.
    /// </summary>
    public int _scrollViewControlCurrentItem;
    /// <summary>
    /// Sorted file list captured on open; pages are cut from it, so files added or removed later
    /// are not seen until the panel is reopened.
    /// </summary>
    private FileInfo[] _scrollViewControlData;

    /// <summary>
    /// Saved once in Start so each open can scroll the list back to its starting position.
    /// </summary>
    private Vector3 _cleanDataGridParentStartLocalPos;
    private Vector2 _cleanDataGridParentClippingOffset;

    void Start()
    {
        // Trailing slash matters because the paths built from this string are used as directories.
        _modelAssetPath = Application.persistentDataPath + "/Model/";
        // The grid's parent is the scroll view and clipping panel, so its position and clip offset
        // together define the scroll state.
        _cleanDataGridParentStartLocalPos = _cleanDataGridObj.transform.parent.localPosition;
        _cleanDataGridParentClippingOffset = _cleanDataGridObj.transform.parent.GetComponent<UIPanel>().clipOffset;
    }


    void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so re-enabling the object never registers the
        // handler twice.
        _cleanDataGridObj.transform.parent.GetComponent<UIScrollView>().onDragFinished += OnDragFinished;
    }

    void OnDisable()
    {
        _cleanDataGridObj.transform.parent.GetComponent<UIScrollView>().onDragFinished -= OnDragFinished;
    }

    void OnDragFinished()
    {
        _cleanDataGridObj.transform.parent.GetComponent<UIScrollView>().UpdateScrollbars(true);
        // Loads another page when the vertical constrain offset computed at the content bounds'
        // minimum corner is 1 or less; otherwise only the layout is refreshed.
        if (_cleanDataGridObj.transform.parent.GetComponent<UIScrollView>().panel.CalculateConstrainOffset(_cleanDataGridObj.transform.parent.GetComponent<UIScrollView>().bounds.min, _cleanDataGridObj.transform.parent.GetComponent<UIScrollView>().bounds.min).y <= 1.0f)
        {
            getInfo();
        }

        flushRank();
    }

    /// <summary>
    /// Appends rows for one page of the snapshot. With a page size of 10 and the index at 0, files
    /// 0 to 9 are tried and the index becomes 10. Indices past the end are skipped, so calls after
    /// the last page add nothing.
    /// </summary>
    public void getInfo()
    {
        for (int i = _scrollViewControlCurrentItem; i < _scrollViewControlCurrentItem + _scrollViewControlPerNum; i++)
        {
            if (i < _scrollViewControlData.Length)
            {
                var item = _scrollViewControlData[i];
                string fileStem = item.Name.Split('.')[0];
                print(fileStem);
                // Only names with exactly one dot and a non-empty stem get a row. For example,
                // "a.bundle" qualifies, while "a.bundle.downloading" and ".x" do not.
                if (!string.IsNullOrEmpty(fileStem) && item.Name.Split('.').Length == 2)
                {
                    GameObject cleanDataRow = Instantiate(Resources.Load("CleanDataChild")) as GameObject;
                    // The full path stored as the row name is what BtnDeleteModelAssetOnClicked
                    // deletes, so it must stay unchanged.
                    cleanDataRow.name = item.FullName;
                    cleanDataRow.transform.parent = _cleanDataGridObj.transform;
                    cleanDataRow.transform.localPosition = Vector3.zero;
                    cleanDataRow.transform.localScale = Vector3.one;

                    EventDelegate onRowClick = new EventDelegate(this, "BtnCleanDataChildToggleChange");
                    // Passes the row itself to the click handler so it can read that row's toggle.
                    onRowClick.parameters[0].obj = cleanDataRow;
                    cleanDataRow.GetComponent<UIButton>().onClick.Add(onRowClick);

                    cleanDataRow.GetComponentInChildren<UILabel>().text = GetFileSize(item);
                    StartCoroutine(DownloadImgAssetFromDevice(cleanDataRow, string.Format("file://{0}/HouseMainImg/{1}.png", Application.persistentDataPath, fileStem)));
                }
                _cleanDataGridObj.GetComponent<UIGrid>().repositionNow = true;
                _cleanDataGridObj.GetComponent<UIGrid>().Reposition();
            }
        }
        _scrollViewControlCurrentItem += _scrollViewControlPerNum;
    }

    void flushRank()
    {
        _cleanDataGridObj.GetComponent<UIGrid>().Reposition();
        _cleanDataGridObj.GetComponent<UIGrid>().repositionNow = true;
        NGUITools.SetDirty(_cleanDataGridObj);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Clears the grid and rebuilds it under the order chosen in the popup. Destroy is deferred to
    /// the end of the frame, so childCount stays fixed while the loop indexes the children.
    /// </summary>
    public void PopupListSortValueOnChanged(GameObject o)
    {
        for (int i = 0; i < _cleanDataGridObj.transform.childCount; i++)
        {
            Destroy(_cleanDataGridObj.transform.GetChild(i).gameObject);
        }

        _cleanDataGridObj.GetComponent<UIGrid>().repositionNow = true;
        _cleanDataGridObj.GetComponent<UIGrid>().Reposition();

        StartCoroutine(UpdateCleanData(o));
    }

    IEnumerator UpdateCleanData(GameObject o)
    {
        // The short wait lets the destroyed rows actually leave the grid before the panel is
        // rebuilt into it.
        yield return new WaitForSeconds(0.1f);
        print("rrrrrrrrrrrrrrrrrr");
        // A value that matches none of the three labels leaves _currentSort as it was.
        switch (o.GetComponent<UIPopupList>().value)
        {
            case "大小":
                {
                    _currentSort = Sort.Size;
                    break;
                }
            case "时间顺序":
                {
                    _currentSort = Sort.CreationTime;
                    break;
                }
            case "时间倒序":
                {
                    _currentSort = Sort.ReverseCreationTime;
                    break;
                }
        }

        BtnOpenCleanDataPanelOnClicked();
    }

    /// <summary>
    /// Rebuilds the whole list from the disk. It creates the Model folder if it is missing, so an
    /// empty folder just yields no rows.
    /// </summary>
    public void BtnOpenCleanDataPanelOnClicked()
    {
        _cleanDataPanelObj.SetActive(true);
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }
        print("删除缓存");
        print(_modelAssetPath);
        DirectoryInfo Dir = new DirectoryInfo(_modelAssetPath);
        FileInfo[] arrFi = Dir.GetFiles();
        switch (_currentSort)
        {
            case Sort.Size:
                {
                    SortAsFileLength(ref arrFi);
                    break;
                }
            case Sort.CreationTime:
                {
                    SortAsFileCreationTime(ref arrFi);
                    break;
                }
            case Sort.ReverseCreationTime:
                {
                    SortAsFileReverseCreationTime(ref arrFi);
                    break;
                }
        }
        _scrollViewControlData = arrFi;

        // Paging restarts at the first file, and the scroll view is put back to the saved position
        // so the new first page is in view.
        _scrollViewControlCurrentItem = 0;
        this._cleanDataGridObj.transform.parent.localPosition = _cleanDataGridParentStartLocalPos;
        this._cleanDataGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _cleanDataGridParentClippingOffset;
        getInfo();

        // The rows are new and unchecked, so the checked count, the delete label and the
        // choose-all state all start over.
        _deleteModelAssetCount = 0;
        _btnDeleteObj.GetComponentInChildren<UILabel>().text = string.Format("删除({0})", _deleteModelAssetCount);

        _btnChooseAllObj.GetComponentInChildren<UILabel>().text = "全选";
        _isChooseAll = false;
    }

    /// <summary>
    /// Sorts in place by creation time, oldest first.
    /// </summary>
    void SortAsFileCreationTime(ref FileInfo[] arrFi)
    {
        Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
        {
            return x.CreationTime.CompareTo(y.CreationTime);
        });
    }

    /// <summary>
    /// Sorts in place by creation time, newest first, by swapping the operands of the comparison.
    /// </summary>
    void SortAsFileReverseCreationTime(ref FileInfo[] arrFi)
    {
        Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
        {
            return y.CreationTime.CompareTo(x.CreationTime);
        });
    }

    /// <summary>
    /// Sorts in place by length, largest first, because y is compared with x.
    /// </summary>
    void SortAsFileLength(ref FileInfo[] arrFi)
    {
        Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
        {
            return y.Length.CompareTo(x.Length);
        });
    }

    public void BtnCloseOpenCleanDataPanelOnClicked()
    {
        print("dsdddddddddddd");
        _cleanDataPanelObj.SetActive(false);
        // Destruction is deferred, so all children are removed even though the loop reads
        // childCount on each pass.
        for (int i = 0; i < _cleanDataGridObj.transform.childCount; i++)
        {
            Destroy(_cleanDataGridObj.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Adjusts the checked count by one according to the state the row's toggle holds when the
    /// click arrives. For example, three checked rows plus one more checked gives "(4)" on the
    /// delete button.
    /// </summary>
    public void BtnCleanDataChildToggleChange(GameObject o)
    {
        if (o.GetComponentInChildren<UIToggle>().value)
        {
            _deleteModelAssetCount++;
            _btnDeleteObj.GetComponentInChildren<UILabel>().text = string.Format("删除({0})", _deleteModelAssetCount);
        }
        else
        {
            _deleteModelAssetCount--;
            _btnDeleteObj.GetComponentInChildren<UILabel>().text = string.Format("删除({0})", _deleteModelAssetCount);
        }
    }


    //删除按钮
    public void BtnDeleteModelAssetOnClicked()
    {
        // Deletes the file named by each checked row and any ".downloading" file beside it, then
        // removes the row. Rows are destroyed only at the end of the frame, so the indices stay
        // valid during the loop.
        for (int i = 0; i < _cleanDataGridObj.transform.childCount; i++)
        {
            if (_cleanDataGridObj.transform.GetChild(i).GetComponentInChildren<UIToggle>().value)
            {
                new FileInfo(_cleanDataGridObj.transform.GetChild(i).name).Delete();
                if (ISAssetExists(string.Format("{0}.downloading", _cleanDataGridObj.transform.GetChild(i).name)))
                {
                    new FileInfo(string.Format("{0}.downloading", _cleanDataGridObj.transform.GetChild(i).name)).Delete();
                }
                Destroy(_cleanDataGridObj.transform.GetChild(i).gameObject);
            }
        }

        // The grid is laid out again after the frame ends, once the destroyed rows are really
        // gone.
        StartCoroutine(CleanDataGridReposition());

        _deleteModelAssetCount = 0;
        _btnDeleteObj.GetComponentInChildren<UILabel>().text = string.Format("删除({0})", _deleteModelAssetCount);
    }

    IEnumerator CleanDataGridReposition()
    {
        yield return new WaitForEndOfFrame();
        _cleanDataGridObj.GetComponent<UIGrid>().repositionNow = true;
        _cleanDataGridObj.GetComponent<UIGrid>().Reposition();
    }


    //全选
    public void BtnChooseAllOnClicked()
    {
        // Checking all rows counts only those that were unchecked. With 5 rows and 2 already
        // checked, the count goes from 2 to 5. Pressing again unchecks every row and sets the
        // count to 0.
        if (_isChooseAll == false)
        {
            _isChooseAll = true;
            for (int i = 0; i < _cleanDataGridObj.transform.childCount; i++)
            {
                if (_cleanDataGridObj.transform.GetChild(i).GetComponent<UIToggle>().value == false)
                {
                    _cleanDataGridObj.transform.GetChild(i).GetComponent<UIToggle>().value = true;
                    _deleteModelAssetCount++;
                }
            }
            _btnDeleteObj.GetComponentInChildren<UILabel>().text = string.Format("删除({0})", _deleteModelAssetCount);
            _btnChooseAllObj.GetComponentInChildren<UILabel>().text = "取消全选";
        }
        else
        {
            _isChooseAll = false;
            for (int i = 0; i < _cleanDataGridObj.transform.childCount; i++)
            {
                _cleanDataGridObj.transform.GetChild(i).GetComponent<UIToggle>().value = false;
            }
            _deleteModelAssetCount = 0;
            _btnDeleteObj.GetComponentInChildren<UILabel>().text = string.Format("删除({0})", 0);
            _btnChooseAllObj.GetComponentInChildren<UILabel>().text = "全选";
        }
    }

    /// <summary>
    /// Creates assetPath if it is missing, then tests the file at assetPath plus fileName. The two
    /// are joined with no separator, so assetPath must end with a slash.
    /// </summary>
    private bool ISAssetExists(string assetPath, string fileName)
    {
        print(assetPath + fileName);
        if (!Directory.Exists(assetPath))
        {
            Directory.CreateDirectory(assetPath);
        }

        if (!new FileInfo(assetPath + fileName).Exists)
        {
            Debug.Log(string.Format("{0}未下载", fileName));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks a full file path and logs when it is absent; used by deletion to find the
    /// ".downloading" companion.
    /// </summary>
    private bool ISAssetExists(string assetPath)
    {
        print(assetPath);
        if (!new FileInfo(assetPath).Exists)
        {
            Debug.Log(string.Format("{0}未下载", assetPath));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Loads a local image into the row's UITexture. Errors from the request are printed, and
    /// exceptions are caught and logged, so a missing thumbnail leaves the row without an image.
    /// </summary>
    private IEnumerator DownloadImgAssetFromDevice(GameObject o, string url)
    {
        WWW www = new WWW(url);

        yield return www;
        print("tttttttttttttttt");
        print(url);
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    o.GetComponentInChildren<UITexture>().mainTexture = www.texture;
                    // Each read of www.texture makes a new copy, so this destroys a copy, not the
                    // texture shown.
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                }

            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }
    /// <summary>
    /// Downloads an image, saves its raw bytes as ID.png in the FurnitureMainImg folder, then shows
    /// it on the row. Errors are handled as in DownloadImgAssetFromDevice.
    /// </summary>
    private IEnumerator DownloadImgAssetFromServe(GameObject o, string ID, string url)
    {
        WWW www = new WWW(url);

        yield return www;
        print("tttttttttttttttt");

        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    var info = www.bytes;
                    CreateModelFile(Application.persistentDataPath + "/FurnitureMainImg/", ID + ".png", info, info.Length);
                    o.GetComponentInChildren<UITexture>().mainTexture = www.texture;
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                }

            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }

    /// <summary>
    /// Creates the directory when needed, then creates or overwrites the file and writes the first
    /// length bytes of info.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)//[方法说明]--生成文件
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        FileStream file = new FileInfo(path + "//" + name).Create();
        file.Write(info, 0, length);
        file.Close();
        file.Dispose();
    }


    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or reaches TB, keeping up to two decimals.
    /// For example, 1536 bytes gives "1.5 KB" and 500 bytes gives "500 B".
    /// </summary>
    private string GetFileSize(FileInfo file)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        double len = file.Length;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1)
        {
            ++order;
            len = len / 1024;
        }
        return String.Format("{0:0.##} {1}", len, sizes[order]);
    }


    /// <summary>
    /// Reads the whole file into memory and returns its MD5 as lowercase hex, two digits per byte,
    /// so 32 characters. A missing file returns an empty string; other I/O exceptions are not
    /// caught.
    /// </summary>
    private string GetFileHash(string filePath)
    {
        try
        {
            FileStream fs = new FileStream(filePath, FileMode.Open);
            // The length is cast to int, so the buffer size is limited to int range.
            int len = (int)fs.Length;
            byte[] data = new byte[len];
            fs.Read(data, 0, len);
            fs.Close();

            System.Security.Cryptography.MD5CryptoServiceProvider MD5 =
                  new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] result = MD5.ComputeHash(data);
            string fileMD5 = "";
            foreach (byte b in result)
            {
                fileMD5 += Convert.ToString(b, 16).PadLeft(2, '0');
            }
            return fileMD5;
        }
        catch (FileNotFoundException ex)
        {
            print(ex.Message);
            return "";
        }
    }

    /// <summary>
    /// Sort orders the popup can select and the open handler applies.
    /// </summary>
    private enum Sort
    {
        Size,
        CreationTime,
        ReverseCreationTime
    }
}
