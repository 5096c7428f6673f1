MODULE Station
  RECORD part
    num id;
    string label;
  ENDRECORD
  VAR part curPart:=[1,"bracket"];
  CONST robtarget pPlace:=[[400,-200,700],[0.707107,0,0.707107,0],[-1,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];

  PROC main()
    MoveJ pPlace,v500,z20,tool0;
    IF curPart.id > 0 THEN
      Place;
    ENDIF
    WaitTime 0.5;
  ENDPROC

  PROC Place()
    MoveL Offs(pPlace,0,0,-50),v100,fine,tool0;
  ENDPROC
ENDMODULE
