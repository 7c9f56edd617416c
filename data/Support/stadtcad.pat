;;
;; StadtCAD - Schraffurmuster für die Stadtplanung (Beispiel)
;;
;%UNITS=MM
*SOLID, Volle Füllung
45, 0,0, 0,.125
*SC_GRUEN, Grünfläche (Raster aus Strichen)
0, 0,0, 0,5, 1,-4
90, 0,0, 0,5, 1,-4
*SC_WALD, Wald, Gehölzfläche
45, 0,0, 0,3
135, 0,0, 0,3
*SC_WASSER, Wasserfläche
0, 0,0, 0,2, 3,-1
*SC_GEBAEUDE, Gebäude (diagonal schraffiert)
45, 0,0, 0,1
