// 把 GetNoNameXML.aspx 取出的记录列入表格 rows; 点一行, 把该行交回打开的窗口 (window.returnValue)
function pickList(url) {
	var x = new XMLHttpRequest();
	x.open("GET", url, false);
	x.send();
	var rows = x.responseXML.getElementsByTagName("z:row"), tb = document.getElementById("rows");
	for (var i = 0; i < rows.length; i++) {
		var tr = tb.insertRow(-1), picked = {};
		for (var j = 0; j < rows[i].attributes.length; j++) {
			picked[rows[i].attributes[j].name] = tr.insertCell(-1).textContent = rows[i].attributes[j].value;
		}
		tr.picked = picked;
		tr.onclick = function () { window.returnValue = this.picked; window.close(); };
	}
}
