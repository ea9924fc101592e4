<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<title>Log</title>
<style type="text/css">
body { font: 9pt Verdana; margin: 4px; }
table { border-collapse: collapse; }
th { background: #DDDDDD; text-align: left; }
.tableCol1, .tableFailCol1, .tableSucessCol1 { background: #F0F0F0; }
.tableFailCol0, .tableFailCol1 { color: red; }
.tableSucessCol0, .tableSucessCol1 { color: green; }
</style>
</head>
<body>