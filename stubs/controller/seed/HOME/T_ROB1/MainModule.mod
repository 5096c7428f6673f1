MODULE MainModule
  CONST robtarget pHome:=[[500,0,600],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
  PERS robtarget pPick:=[[600,100,400],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
  VAR num nCount:=0;

  PROC main()
    MoveJ pHome,v1000,z50,tool0;
    Pick;
    Incr nCount;
    TPWrite "Cycle done";
  ENDPROC

  PROC Pick()
    MoveL pPick,v200,fine,tool0;
    MoveL [[600,100,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]],v200,z10,tool0;
  ENDPROC
ENDMODULE
