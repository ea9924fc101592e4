<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<title>Parameter</title>
<style type="text/css">
body { font: 9pt Verdana; margin: 4px; }
table { border-collapse: collapse; }
th { background: #DDDDDD; text-align: left; }
.tableCol1 { background: #F0F0F0; }
.numInputBelowMin, .numInputAboweMax { color: red; }
</style>
</head>
<body>